/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: the shared model
   used by factory.c, node.c, stream.c and event.c. Three simulated devices (two GigE Vision cameras, one
   generic GenTL device), each with a big-endian register space, a GenApi-like feature tree, acquisition
   state and a frame producer thread. All model state is guarded by the one mutex sm_G; C# callbacks are
   only ever called with it released.

   Handles are tagged integers, never pointers: kind << 48 | value. Objects that come and go (factory,
   camera session, data stream, buffer, event, condition) have a serial number as value, so a stale
   handle simply fails to resolve (InvalidHandle). A camera session answers to three kinds (camera,
   local device, port). A node handle is the session serial << 16 | node index. */
#ifndef SIM_H
#define SIM_H
#include "elvimex.h"
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define API __attribute__((visibility("default")))
#pragma GCC visibility push(hidden)

enum { K_FAC = 1, K_TL, K_IF, K_CAM, K_DEV, K_PORT, K_NODE, K_DS, K_BUF, K_EV, K_COND };
#define MKH(k, v) ((void *)(uintptr_t)(((uint64_t)(k) << 48) | (uint64_t)(v)))
#define HK(h) ((int)((uintptr_t)(h) >> 48))
#define HV(h) ((uint64_t)(uintptr_t)(h) & 0xFFFFFFFFFFFFull)

/* ---- objects with a lifetime: header first, all linked in one list ---- */
typedef struct obj { struct obj *next; int kind; uint32_t id; } obj;
extern obj *sm_objs;                      /* every live object, newest first */
void *sm_new(int kind, size_t size);      /* zeroed, linked, serial assigned */
void sm_free(void *o);                    /* unlinks and frees */
void sm_unlink(void *o);                  /* unlinks only: the handle stops resolving */
void *sm_get(void *h, int kind);          /* the live object behind a handle, or NULL */
#define OH(o) MKH(((obj *)(o))->kind, ((obj *)(o))->id)

/* ---- feature nodes ---- */
enum { F_LOCAL = 1, F_LOCK = 2, F_STREAM = 4, F_VOL = 8 };   /* local-device tree, locked while acquiring */
enum { SP_NONE, SP_PAYLOAD, SP_W, SP_H, SP_OX, SP_OY, SP_START, SP_STOP, SP_RESET, SP_CHUNK, SP_EV, SP_LINK };
enum { CH_OX, CH_OY, CH_W, CH_H, CH_PF, CH_TS, CH_FID, CH_N };     /* chunk fields (SP_CHUNK + k) */
enum { EV_ACQSTART, EV_ACQEND, EV_FRAMESTART, EV_N };             /* camera events */
#define EVID_BASE 0x9000                                            /* GigE Vision event id of EV_ACQSTART */

typedef struct node {
    char *name;                            /* enum entries: "EnumEntry_<Enum>_<Entry>" */
    const char *disp, *tip, *unit, *rep, *cs;   /* cs: constant string value (not in registers) */
    int type, am, vis, ns, flags, sp, arg, parent, sel, prec;
    int64_t min, max, inc;                 /* IInteger limits; enum entries keep their value in min */
    double fmin, fmax, finc;
    int64_t iv[4]; double dv[4];           /* value per selector position (index 0 if not selected) */
    uint32_t addr, len;                    /* register-backed value (big-endian), IRegister range */
} node;

#define NCAM 3
#define REGSZ 0x10000
#define TICK_HZ 125000000ull
typedef struct cam {
    int idx, gige, bayer;
    const char *vendor, *model, *serial, *devid, *devtype;
    uint8_t ip[4], mac[6];
    int sensw, sensh;
    uint8_t reg[REGSZ];                    /* register space, big-endian like the GigE bootstrap */
    node *n; int nn, nremote;              /* remote nodes first, then the local-device nodes */
    int ctrl, excl, nsess;                 /* access held by open sessions */
    int acq; uint64_t left, block;         /* acquiring (AcquisitionStart..Stop), frames left, last block id */
    int64_t evv[EV_N][2];                  /* event data nodes: timestamp, frame id */
    int nstarted, prod; pthread_t th;      /* started streams; producer 0 none, 1 running, 2 being joined */
    uint32_t pgen;                         /* producer generation (a detached producer ends itself) */
    pthread_cond_t cv;
    uint64_t t0;                           /* monotonic ns at power-on */
    int ix[16];                            /* indices of the nodes the model itself uses (X_*) */
} cam;
enum { X_W, X_H, X_OX, X_OY, X_PF, X_MODE, X_COUNT, X_FPS, X_CHUNK, X_REVX, X_EVNOT, X_DKEY, X_GKEY, X_GMASK, X_GAIN, X_EXP };
extern cam sm_cams[NCAM];
extern pthread_mutex_t sm_G;
#define LOCK() pthread_mutex_lock(&sm_G)
#define UNLOCK() pthread_mutex_unlock(&sm_G)

/* ---- sessions (an open camera) ---- */
typedef struct sess {
    obj o; cam *c; int access; uint32_t fac;
    J_NODE_CALLBACK *cb; int8_t *imp_am, *imp_vis;          /* per node */
    int chunk; uint32_t nch; ChunkInfoParameterStruct ch[8]; int64_t chv[CH_N];
} sess;
sess *sm_sess(void *h);                   /* accepts camera, local device and port handles */

/* ---- data streams and buffers ---- */
#define MAXB 64
enum { B_ANN, B_IN, B_OUT, B_APP, B_FILL };
struct ev;
typedef struct buf {
    obj o; struct ds *d; uint8_t *base; size_t size; void *priv; int st, num, incomplete;
    uint64_t seq, ts, blk, layout, pf; int w, h, ox, oy; size_t img, filled; uint32_t nch;
    ChunkInfoParameterStruct ch[2];
} buf;
typedef struct ds {
    obj o; sess *s; cam *c; int started, waiters, dead; uint32_t abort;
    uint64_t toacq, deliv, under, corrupt, seq; uint32_t par[9];
    buf *b[MAXB]; int nb; struct ev *nbev; pthread_cond_t cv;
} ds;

/* ---- events and conditions ---- */
#define QMAX 64
typedef struct { int32_t conn; uint16_t id, ch, blk, len; uint64_t ts; uint8_t data[8]; } evq;
typedef struct ev { obj o; int type; sess *s; ds *d; uint32_t cond; int qh, qn; evq q[QMAX]; } ev;
typedef struct cnd { obj o; pthread_cond_t cv; uint32_t cnt; int ex, waiters, dead; } cnd;
void sm_cond_post(uint32_t id);           /* one signal (counted) on a condition by serial */
void sm_ev_push(ev *e, const evq *q);      /* queue + signal */

/* ---- callbacks collected under the lock, called after it is released ---- */
typedef struct { int n; struct { J_NODE_CALLBACK fn; void *h; } e[48]; } cblist;
void sm_cb_note(cblist *l, cam *c, int node);
void sm_cb_run(cblist *l);

/* ---- model helpers (model.c) ---- */
int sm_find(cam *c, const char *name, int local);            /* node index or -1 */
int sm_am(sess *s, int i);                                     /* effective access mode */
void sm_limits(cam *c, int i, int64_t *mn, int64_t *mx);      /* current IInteger limits */
int sm_entry(cam *c, int e, int64_t v, const char *name);     /* entry of enum e by value or by name */
int sm_selpos(cam *c, int i);                                  /* value slot of node i */
int64_t sm_payload(cam *c);
int64_t sm_val(cam *c, int x);                                 /* raw value of node c->ix[x] */
double sm_valf(cam *c, int x);
#define CHID_IMAGE 0xE1500001u                                 /* chunk ids: image data, image info */
#define CHID_INFO 0xE1500002u
#define CH_INFO_LEN 40                                         /* OX OY W H PF pad (u32) TS FID (u64), BE */
#define CH_EXTRA (8 + CH_INFO_LEN + 8)                         /* two GigE chunk trailers (id, length) */
uint64_t sm_ticks(cam *c);
int sm_bpp(uint64_t pf);                                       /* bytes per pixel */
uint64_t sm_rd(cam *c, uint32_t a, int len);                   /* big-endian register read */
void sm_wr(cam *c, uint32_t a, int len, uint64_t v);
J_STATUS sm_geti(sess *s, int i, int64_t *v);
J_STATUS sm_seti(sess *s, int i, int64_t v, cblist *l);
J_STATUS sm_getf(sess *s, int i, double *v);
J_STATUS sm_setf(sess *s, int i, double v, cblist *l);
J_STATUS sm_gets(sess *s, int i, char *b, size_t n);
J_STATUS sm_sets(sess *s, int i, const char *v, cblist *l);
J_STATUS sm_exec(sess *s, int i, cblist *l);
void sm_event(cam *c, int which, uint64_t ts, uint64_t fid, cblist *l);   /* GigE Vision event */
void sm_conn_event(cam *c, int status);
void sm_acq_stop(cam *c, cblist *l);                           /* camera stops acquiring */
void sm_prod_kick(cam *c);                                     /* start the producer if needed */
void sm_prod_join(cam *c);                                     /* wait for an idle producer to exit */
void sm_sess_close(sess *s, cblist *l);                         /* under the lock; may release it */
void sm_ds_close(ds *d);
buf *sm_pop_out(ds *d);                                        /* oldest delivered buffer, handed to the app */
int sm_count(ds *d, int st);
void sm_deadline(struct timespec *t, uint64_t ms);             /* CLOCK_MONOTONIC now + ms */
void sm_cv_init(pthread_cond_t *cv);                           /* a condition variable on CLOCK_MONOTONIC */

/* ---- errors and strings ---- */
J_STATUS sm_gerr(const node *n, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
J_STATUS sm_sout(char *buf, uint32_t *size, const char *s);
void sm_put(void *dst, uint32_t *size, uint64_t v);           /* min(*size, 8) little-endian bytes */

#pragma GCC visibility pop
#endif
