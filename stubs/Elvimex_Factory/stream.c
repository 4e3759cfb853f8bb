/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: data streams,
   buffers and the frame producer, plus chunk attach/update/detach. One producer
   thread per camera runs while at least one of its streams is started. While the camera acquires
   (AcquisitionStart .. AcquisitionStop or the end of a SingleFrame/MultiFrame count) it makes a frame
   every 1/AcquisitionFrameRate: block id and timestamp from the camera's tick counter, a FrameStart
   event, and into the oldest queued buffer of every started stream a test image in the current
   PixelFormat, Width, Height, offsets and ReverseX (a diagonal ramp that moves 3 levels per frame,
   sensor-based so offsets move it, scaled by ExposureTime / 10 ms; Bayer frames are an RGGB mosaic
   with R, G, B at 3/4, 1 and 1/2 of the ramp; RGBa8 frames carry those R, G, B in every pixel and, as
   alpha, a checkerboard of 16-pixel squares; formats over 8 bits are 16-bit little-endian words at
   their bit depth). With ChunkModeActive the buffer is a chunk payload: image chunk, info chunk
   (OffsetX, OffsetY, Width, Height, PixelFormat, timestamp, frame id; big-endian) and GigE chunk
   trailers; such buffers report Width and Height 0 (as chunk-only payloads do), so the caller takes
   the geometry from the chunk features. A frame finding no queued buffer counts as lost (underrun).
   Buffers are filled outside the lock in state B_FILL; stop, revoke and close wait for that, so no
   buffer is touched after StopAcquisition or RevokeBuffer. */
#include "sim.h"
#include <errno.h>
#include <math.h>
#include <stdlib.h>

/* ------------------------------------------------------------------ test image */
static int depth(uint64_t pf)
{
    switch (pf & 0xFFFF) {
    case 0x0003: case 0x000D: return 10;
    case 0x0005: case 0x0011: return 12;
    case 0x0007: case 0x002F: return 16;
    }
    return 8;
}

typedef struct { int w, h, ox, oy, revx, bayer; uint64_t pf, ts, blk; size_t img; double light; } frm;

static void gen(uint8_t *p, const frm *f)
{
    static const int scale[4] = { 3, 4, 4, 2 };      /* R G G B, in quarters */
    uint32_t maxv = (1u << depth(f->pf)) - 1, lut[4][256];
    int bpp = sm_bpp(f->pf);
    for (int k = 0; k < 4; k++)
        for (int v = 0; v < 256; v++) lut[k][v] = (uint32_t)fmin(maxv, (double)v * (f->bayer ? scale[k] : 4) * maxv * f->light / 1020);
    for (int y = 0; y < f->h; y++) {
        unsigned r0 = f->oy + y + 3 * (unsigned)f->blk;
        const uint32_t *even = lut[f->bayer ? (y & 1) * 2 : 0], *odd = lut[f->bayer ? (y & 1) * 2 + 1 : 0];
        for (int x = 0; x < f->w; x++) {
            unsigned X = f->ox + (f->revx ? f->w - 1 - x : x), i = (r0 + X) & 255;
            uint32_t v = (x & 1 ? odd : even)[i];
            if (bpp == 4) *p++ = lut[0][i], *p++ = lut[1][i], *p++ = lut[3][i], *p++ = (X ^ (f->oy + y)) & 16 ? 255 : 64;
            else if (bpp == 1) *p++ = v;
            else *p++ = v, *p++ = v >> 8;
        }
    }
}

static void be(uint8_t *p, int n, uint64_t v)
{
    while (n--) p[n] = v, v >>= 8;
}

static void chunks(uint8_t *p, const frm *f)
{
    uint8_t *q = p + f->img;
    be(q, 4, CHID_IMAGE), be(q + 4, 4, f->img), q += 8;
    memset(q, 0, CH_INFO_LEN);
    be(q, 4, f->ox), be(q + 4, 4, f->oy), be(q + 8, 4, f->w), be(q + 12, 4, f->h), be(q + 16, 4, f->pf);
    be(q + 24, 8, f->ts), be(q + 32, 8, f->blk), q += CH_INFO_LEN;
    be(q, 4, CHID_INFO), be(q + 4, 4, CH_INFO_LEN);
}

/* ------------------------------------------------------------------ producer */
static buf *oldest(ds *d, int st)
{
    buf *r = NULL;
    for (int k = 0; k < d->nb; k++)
        if (d->b[k]->st == st && (!r || d->b[k]->seq < r->seq)) r = d->b[k];
    return r;
}

int sm_count(ds *d, int st)
{
    int n = 0;
    for (int k = 0; k < d->nb; k++) n += d->b[k]->st == st;
    return n;
}

buf *sm_pop_out(ds *d)
{
    buf *b = oldest(d, B_OUT);
    if (b) b->st = B_APP;
    return b;
}

static void frame(cam *c, cblist *l)
{
    frm f = { (int)sm_val(c, X_W), (int)sm_val(c, X_H), (int)sm_val(c, X_OX), (int)sm_val(c, X_OY),
              (int)sm_val(c, X_REVX), 0, (uint64_t)sm_val(c, X_PF), sm_ticks(c), ++c->block, 0, sm_valf(c, X_EXP) / 10000 };
    int chunk = sm_val(c, X_CHUNK) != 0, nf = 0;
    buf *fill[16];
    f.bayer = c->bayer && (f.pf & 0xFFFF) > 7;           /* Mono8..Mono16 ids are 1, 3, 5, 7 */
    f.img = (size_t)f.w * f.h * sm_bpp(f.pf);
    size_t pay = f.img + (chunk ? CH_EXTRA : 0);
    sm_event(c, EV_FRAMESTART, f.ts, f.blk, l);
    for (obj *o = sm_objs; o; o = o->next) {
        ds *d = (ds *)o;
        if (o->kind != K_DS || d->c != c || !d->started || !d->toacq) continue;
        buf *b = oldest(d, B_IN);
        if (!b) { d->under++; continue; }
        if (b->size < pay || nf == 16) { d->corrupt++; continue; }   /* too small: dropped, stays queued */
        b->st = B_FILL, b->w = f.w, b->h = f.h, b->ox = f.ox, b->oy = f.oy, b->pf = f.pf, b->ts = f.ts;
        b->blk = f.blk, b->img = f.img, b->filled = pay, b->nch = chunk ? 2 : 0, b->layout = chunk ? 1 + f.img : 0;
        b->ch[0] = (ChunkInfoParameterStruct){ CHID_IMAGE, 0, f.img };
        b->ch[1] = (ChunkInfoParameterStruct){ CHID_INFO, f.img + 8, CH_INFO_LEN };
        fill[nf++] = b;
    }
    if (c->left && !--c->left) sm_acq_stop(c, l);        /* SingleFrame / MultiFrame count reached */
    UNLOCK();
    for (int k = 0; k < nf; k++) {
        gen(fill[k]->base, &f);
        if (chunk) chunks(fill[k]->base, &f);
    }
    LOCK();
    for (int k = 0; k < nf; k++) {
        buf *b = fill[k];
        ds *d = b->d;
        if (d->started) {
            b->st = B_OUT, b->seq = ++d->seq, d->deliv++;
            if (d->toacq != UINT64_MAX) d->toacq--;
            if (d->nbev) sm_cond_post(d->nbev->cond);
        } else
            b->st = B_IN;                                  /* stopped meanwhile: stays queued */
        pthread_cond_broadcast(&d->cv);
    }
}

static void *producer(void *arg)
{
    cam *c = arg;
    struct timespec next, now;
    cblist l = { 0 };
    LOCK();
    uint32_t gen0 = c->pgen;
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (c->nstarted > 0 && c->pgen == gen0) {
        if (!c->acq) {
            pthread_cond_wait(&c->cv, &sm_G);
            clock_gettime(CLOCK_MONOTONIC, &next);
            continue;
        }
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (now.tv_sec > next.tv_sec || (now.tv_sec == next.tv_sec && now.tv_nsec >= next.tv_nsec)) {
            double fps = sm_valf(c, X_FPS);
            uint64_t per = (uint64_t)(1e9 / (fps > 0 ? fps : 30)), t = next.tv_sec * 1000000000ull + next.tv_nsec + per;
            uint64_t tn = now.tv_sec * 1000000000ull + now.tv_nsec;
            if (t + per < tn) t = tn + per;                /* far behind: no burst */
            next.tv_sec = t / 1000000000ull, next.tv_nsec = t % 1000000000ull;
            frame(c, &l);
            UNLOCK();
            sm_cb_run(&l);
            LOCK();
        } else
            pthread_cond_timedwait(&c->cv, &sm_G, &next);
    }
    UNLOCK();
    return NULL;
}

void sm_prod_kick(cam *c)
{
    if (c->nstarted <= 0) return;
    while (c->prod == 2) pthread_cond_wait(&c->cv, &sm_G);
    if (c->prod == 0 && !pthread_create(&c->th, NULL, producer, c)) c->prod = 1;
    pthread_cond_broadcast(&c->cv);
}

void sm_prod_join(cam *c)
{
    if (c->nstarted > 0 || c->prod != 1) return;
    pthread_cond_broadcast(&c->cv);
    if (pthread_equal(pthread_self(), c->th)) {            /* stopped from a callback on the producer */
        pthread_detach(c->th);
        c->pgen++, c->prod = 0;
        return;
    }
    pthread_t th = c->th;
    c->prod = 2;
    UNLOCK();
    pthread_join(th, NULL);
    LOCK();
    c->prod = 0;
    pthread_cond_broadcast(&c->cv);
}

/* ------------------------------------------------------------------ streams */
static J_STATUS create(void *hCam, uint32_t ch, void **hDS)
{
    if (!hDS) return J_ERR_INVALID_PARAMETER;
    *hDS = NULL;
    LOCK();
    sess *s = sm_sess(hCam);
    J_STATUS r = s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
    for (obj *o = sm_objs; o && !r; o = o->next)
        if (o->kind == K_DS && ((ds *)o)->s == s) r = J_ERR_RESOURCE_IN_USE;
    if (!r && ch) r = J_ERR_INVALID_PARAMETER;
    ds *d = r ? NULL : sm_new(K_DS, sizeof *d);
    if (d) {
        d->s = s, d->c = s->c, d->par[DSP_CanResend] = 1, d->par[DSP_PassCorruptFrames] = 1, d->par[DSP_RxTimeout] = 1000;
        sm_cv_init(&d->cv);
        *hDS = OH(d);
    } else if (!r)
        r = J_ERR_ERROR;
    UNLOCK();
    return r;
}

API J_STATUS J_Camera_CreateDataStream(void *hCam, uint32_t ch, void **hDS) { return create(hCam, ch, hDS); }
API J_STATUS J_Camera_CreateDataStreamMc(void *hCam, uint32_t ch, void **hDS, uint32_t mcip)
{
    (void)mcip;                                          /* multicast: every stream of a camera gets its frames */
    return create(hCam, ch, hDS);
}

API J_STATUS J_DataStream_SetParam(void *hDS, EDataStreamParamCmd cmd, StreamParameterStruct *p, uint32_t *size)
{
    if (!p || !size || cmd < DSP_CanResend || cmd > DSP_EnableWireSharkMode) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (d) d->par[cmd] = cmd == DSP_EnableWireSharkMode || *size < 4 ? *(uint8_t *)p : p->CanResend;
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_DataStream_GetStreamInfo(void *hDS, EStreamInfoCmd cmd, StreamInfoStruct *info, uint32_t *size)
{
    uint64_t v = 0;
    J_STATUS r = J_ST_SUCCESS;
    if (!info || !size) return J_ERR_INVALID_PARAMETER;
    if (!*size) return J_ERR_INVALID_BUFFER_SIZE;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (!d) r = J_ERR_INVALID_HANDLE;
    else switch (cmd) {
        case SI_NUMBER_OF_FRAMES_DELIVERED: v = d->deliv; break;
        case SI_NUM_UNDERRUN: v = d->under; break;
        case SI_NUMBER_OF_FRAMES_ANNOUNCED: v = d->nb; break;
        case SI_NUMBER_OF_FRAMES_QUEUED: v = sm_count(d, B_IN); break;
        case SI_NUMBER_OF_FRAMES_AWAIT_DELIVERY: v = sm_count(d, B_OUT); break;
        case SI_NUM_STARTED: v = d->deliv + d->under + d->corrupt; break;
        case SI_PAYLOAD_SIZE: v = sm_payload(d->c); break;
        case SI_ISGRABBING: v = d->started; break;
        case SI_DEFINES_PAYLOADSIZE: v = 1; break;
        case SI_NUM_CHUNKS_MAX: v = 2; break;
        case SI_NUM_ANNOUNCE_MIN: case SI_BUF_ALIGNMENT: v = 1; break;
        case SI_NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY: v = d->corrupt; break;
        case SI_NUMBER_OF_RESENDS_REQUESTED_COUNT: v = 0; break;
        default: r = J_ERR_NOT_AVAILABLE;
        }
    UNLOCK();
    if (!r) sm_put(info, size, v);
    return r;
}

static buf *getbuf(ds *d, void *h)
{
    buf *b = sm_get(h, K_BUF);
    return b && b->d == d ? b : NULL;
}

API J_STATUS J_DataStream_AnnounceBuffer(void *hDS, void *buffer, uint32_t size, void *priv, void **hBuf)
{
    if (!hBuf) return J_ERR_INVALID_PARAMETER;
    *hBuf = NULL;
    if (!buffer || !size) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    buf *b = d && d->nb < MAXB ? sm_new(K_BUF, sizeof *b) : NULL;
    if (b) {
        b->d = d, b->base = buffer, b->size = size, b->priv = priv, b->num = d->nb;
        d->b[d->nb++] = b;
        *hBuf = OH(b);
    }
    UNLOCK();
    return !d ? J_ERR_INVALID_HANDLE : b ? J_ST_SUCCESS : J_ERR_RESOURCE_IN_USE;
}

API J_STATUS J_DataStream_QueueBuffer(void *hDS, void *hBuf)
{
    J_STATUS r = J_ST_SUCCESS;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    buf *b = d ? getbuf(d, hBuf) : NULL;
    if (!b) r = J_ERR_INVALID_HANDLE;
    else if (b->st == B_FILL) r = J_ERR_RESOURCE_IN_USE;
    else if (b->st != B_IN) b->st = B_IN, b->seq = ++d->seq, b->filled = 0, b->nch = 0, b->layout = 0;
    UNLOCK();
    return r;
}

API J_STATUS J_DataStream_RevokeBuffer(void *hDS, void *hBuf, void **base, void **priv)
{
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    buf *b = d ? getbuf(d, hBuf) : NULL;
    while (b && b->st == B_FILL) pthread_cond_wait(&d->cv, &sm_G), b = getbuf(d, hBuf);
    if (b) {
        if (base) *base = b->base;
        if (priv) *priv = b->priv;
        int k = 0;
        while (d->b[k] != b) k++;
        memmove(d->b + k, d->b + k + 1, (--d->nb - k) * sizeof *d->b);
        sm_free(b);
    }
    UNLOCK();
    return b ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_DataStream_FlushQueue(void *hDS, EAcqQueueType type)
{
    static const int8_t MOVE[5][5] = {               /* [type][state] -> new state, -1 keep */
        { -1, B_OUT, -1, -1, -1 },                   /* INPUT_TO_OUTPUT */
        { -1, -1, B_ANN, -1, -1 },                   /* OUTPUT_DISCARD */
        { B_IN, -1, B_IN, B_IN, -1 },                /* ALL_TO_INPUT */
        { B_IN, -1, -1, -1, -1 },                    /* UNQUEUED_TO_INPUT */
        { -1, B_ANN, B_ANN, -1, -1 } };              /* ALL_DISCARD */
    if (type < 0 || type > 4) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    for (int k = 0; d && k < d->nb; k++) {
        buf *b = d->b[k];
        int to = MOVE[type][b->st];
        if (to < 0) continue;
        if (to == B_OUT && b->st == B_IN) b->filled = 0, b->nch = 0, b->layout = 0;   /* delivered empty */
        b->st = to, b->seq = ++d->seq;
    }
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_DataStream_StartAcquisition(void *hDS, EAcqStartFlags flags, uint64_t num)
{
    (void)flags;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (d) {
        d->toacq = num ? num : UINT64_MAX;
        if (!d->started) d->started = 1, d->c->nstarted++;
        sm_prod_kick(d->c);
    }
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

static void stop(ds *d)
{
    if (d->started) d->started = 0, d->c->nstarted--;
    d->abort++;
    pthread_cond_broadcast(&d->cv);
    while (sm_count(d, B_FILL)) pthread_cond_wait(&d->cv, &sm_G);
    sm_prod_join(d->c);                                  /* releases the lock while joining */
}

API J_STATUS J_DataStream_StopAcquisition(void *hDS, EAcqStopFlags flags)
{
    (void)flags;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (d) stop(d);
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

void sm_ds_close(ds *d)
{
    uint32_t id = d->o.id;
    stop(d);
    if (!sm_get(MKH(K_DS, id), K_DS)) return;             /* closed by someone else meanwhile */
    sm_unlink(d);
    for (obj *o = sm_objs; o; o = o->next)
        if (o->kind == K_EV && ((ev *)o)->d == d) ((ev *)o)->d = NULL;
    for (int k = 0; k < d->nb; k++) sm_free(d->b[k]);
    d->dead = 1;
    pthread_cond_broadcast(&d->cv);
    while (d->waiters) pthread_cond_wait(&d->cv, &sm_G);
    pthread_cond_destroy(&d->cv);
    free(d);
}

API J_STATUS J_DataStream_Close(void *hDS)
{
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (d) sm_ds_close(d);
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

/* ------------------------------------------------------------------ buffer info, chunks */
API J_STATUS J_DataStream_GetBufferInfo(void *hDS, void *hBuf, EBufferInfoCmd cmd, BufferInfoStruct *info, uint32_t *size)
{
    uint64_t v = 0;
    J_STATUS r = J_ST_SUCCESS;
    if (!info || !size) return J_ERR_INVALID_PARAMETER;
    if (!*size) return J_ERR_INVALID_BUFFER_SIZE;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    buf *b = d ? getbuf(d, hBuf) : NULL;
    int full = b && b->filled, img = full && !b->nch;    /* chunk payloads carry no image leader */
    if (!b) r = J_ERR_INVALID_HANDLE;
    else switch (cmd) {
        case BI_BASE: v = (uintptr_t)b->base; break;
        case BI_SIZE: v = full ? b->img : b->size; break;
        case BI_USER_PTR: v = (uintptr_t)b->priv; break;
        case BI_TIMESTAMP: v = b->ts; break;
        case BI_NEW_DATA: v = full && (b->st == B_OUT || b->st == B_APP); break;
        case BI_ISQUEUED: v = b->st == B_IN; break;
        case BI_IS_ACQUIRING: v = b->st == B_FILL; break;
        case BI_IS_INCOMPLETE: v = 0; break;
        case BI_SIZE_FILLED: v = full ? b->filled : 0; break;
        case BI_WIDTH: v = img ? b->w : 0; break;
        case BI_HEIGHT: v = img ? b->h : 0; break;
        case BI_XOFFSET: v = img ? b->ox : 0; break;
        case BI_YOFFSET: v = img ? b->oy : 0; break;
        case BI_XPADDING: case BI_YPADDING: case BI_IMAGEOFFSET: case BI_NUM_PACKETS_MISSING: v = 0; break;
        case BI_FRAMEID: v = b->blk; break;
        case BI_IMAGEPRESENT: v = full; break;
        case BI_PAYLOADTYPE: v = full ? (b->nch ? 4 : 1) : 0; break;     /* GenTL: 1 image, 4 chunk data */
        case BI_PIXELFORMAT: v = b->pf; break;
        case BI_PIXELFORMAT_NAMESPACE: v = 1; break;                    /* GEV */
        case BI_DELIVERED_IMAGEHEIGHT: v = full ? b->h : 0; break;
        case BI_DELIVERED_CHUNKPAYLOADSIZE: v = full ? b->filled - b->img : 0; break;
        case BI_CHUNKLAYOUTID: v = full ? b->layout : 0; break;
        case BI_NUMBER: v = b->num; break;
        default: r = J_ERR_NOT_AVAILABLE;
        }
    UNLOCK();
    if (!r) sm_put(info, size, v);
    return r;
}

API J_STATUS J_DataStream_GetBufferChunkData(void *hDS, void *hBuf, void *chunkInfo, uint32_t *num)
{
    if (!num) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    buf *b = d ? getbuf(d, hBuf) : NULL;
    if (b) {
        uint32_t n = b->filled ? b->nch : 0;
        if (chunkInfo) {
            if (n > *num) n = *num;
            memcpy(chunkInfo, b->ch, n * sizeof(ChunkInfoParameterStruct));
        }
        *num = n;
    }
    UNLOCK();
    return b ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

static J_STATUS parse(sess *s, const uint8_t *p)
{
    size_t lim = SIZE_MAX;
    if (!p) return J_ERR_INVALID_PARAMETER;
    for (obj *o = sm_objs; o; o = o->next)
        if (o->kind == K_BUF && ((buf *)o)->base == p) lim = ((buf *)o)->size;
    for (uint32_t k = 0; k < s->nch; k++) {
        ChunkInfoParameterStruct *c = &s->ch[k];
        if (c->ChunkID != CHID_INFO || c->ChunkLength < CH_INFO_LEN || c->ChunkOffset + CH_INFO_LEN > lim) continue;
        const uint8_t *q = p + c->ChunkOffset;
        for (int f = 0; f < CH_N; f++) {
            int off = f < CH_TS ? 4 * f : 24 + 8 * (f - CH_TS), n = f < CH_TS ? 4 : 8;
            uint64_t v = 0;
            for (int i = 0; i < n; i++) v = v << 8 | q[off + i];
            s->chv[f] = (int64_t)v;
        }
    }
    return J_ST_SUCCESS;
}

API J_STATUS J_Camera_AttachChunkData(void *hCam, void *bufp, void *chunkInfo, uint32_t num)
{
    J_STATUS r = J_ERR_INVALID_HANDLE;
    if (!chunkInfo && num) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    if (s) {
        s->nch = num < 8 ? num : 8;                      /* the caller frees the array right after */
        memcpy(s->ch, chunkInfo, s->nch * sizeof(ChunkInfoParameterStruct));
        s->chunk = 1;
        r = parse(s, bufp);
    }
    UNLOCK();
    return r;
}

API J_STATUS J_Camera_UpdateChunkData(void *hCam, void *bufp)
{
    LOCK();
    sess *s = sm_sess(hCam);
    J_STATUS r = !s ? J_ERR_INVALID_HANDLE : !s->chunk ? J_ERR_NOT_AVAILABLE : parse(s, bufp);
    UNLOCK();
    return r;
}

API J_STATUS J_Camera_DetachChunkData(void *hCam)
{
    LOCK();
    sess *s = sm_sess(hCam);
    if (s) s->chunk = 0, s->nch = 0;
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}
