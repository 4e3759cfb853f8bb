/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: condition objects
   and event registrations. A condition counts the signals the simulated devices post
   (one per queued event or delivered buffer); J_Event_SignalCondition from the caller only makes sure
   one is pending, so the C# "re-signal while the queue is not empty" loop causes no spurious wake-ups.
   J_Event_ExitCondition makes every present and later wait return WaitExit. Conditions wait on the
   model mutex, so a condition closed while waited on is freed by its last waiter. */
#include "sim.h"
#include <errno.h>
#include <stdlib.h>

void sm_deadline(struct timespec *t, uint64_t ms)
{
    clock_gettime(CLOCK_MONOTONIC, t);
    t->tv_sec += ms / 1000;
    t->tv_nsec += (ms % 1000) * 1000000;
    if (t->tv_nsec >= 1000000000) t->tv_sec++, t->tv_nsec -= 1000000000;
}

void sm_cv_init(pthread_cond_t *cv)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(cv, &a);
    pthread_condattr_destroy(&a);
}

/* ------------------------------------------------------------------ conditions */
void sm_cond_post(uint32_t id)
{
    cnd *c = id ? sm_get(MKH(K_COND, id), K_COND) : NULL;
    if (c && c->cnt < 1u << 30) c->cnt++, pthread_cond_signal(&c->cv);
}

API J_STATUS J_Event_CreateCondition(void **h)
{
    if (!h) return J_ERR_INVALID_PARAMETER;
    LOCK();
    cnd *c = sm_new(K_COND, sizeof *c);
    if (c) sm_cv_init(&c->cv);
    *h = c ? OH(c) : NULL;
    UNLOCK();
    return c ? J_ST_SUCCESS : J_ERR_ERROR;
}

API J_STATUS J_Event_WaitForCondition(void *h, uint32_t timeout, ECondWaitResult *res)
{
    struct timespec t;
    int r = CWR_WaitTimeout;
    LOCK();
    cnd *c = sm_get(h, K_COND);
    if (!c) {
        UNLOCK();
        if (res) *res = CWR_WaitError;
        return J_ERR_INVALID_HANDLE;
    }
    sm_deadline(&t, timeout);
    c->waiters++;
    for (;;) {
        if (c->ex) { r = CWR_WaitExit; break; }
        if (c->cnt) { c->cnt--, r = CWR_WaitSignal; break; }
        if (timeout == 0) break;
        if ((timeout == 0xFFFFFFFF ? pthread_cond_wait(&c->cv, &sm_G) : pthread_cond_timedwait(&c->cv, &sm_G, &t)) == ETIMEDOUT) {
            if (c->ex) r = CWR_WaitExit;
            else if (c->cnt) c->cnt--, r = CWR_WaitSignal;
            break;
        }
    }
    if (!--c->waiters && c->dead) pthread_cond_destroy(&c->cv), free(c);
    UNLOCK();
    if (res) *res = r;
    return J_ST_SUCCESS;
}

static J_STATUS cond_op(void *h, int op)
{
    LOCK();
    cnd *c = sm_get(h, K_COND);
    if (c) switch (op) {
        case 0: if (!c->cnt) c->cnt = 1; pthread_cond_signal(&c->cv); break;      /* signal */
        case 1: c->ex = 1; pthread_cond_broadcast(&c->cv); break;                  /* exit */
        case 2: c->ex = 0, c->cnt = 0; break;                                      /* reset */
        case 3:                                                                    /* close */
            sm_unlink(c);
            c->dead = c->ex = 1;
            if (c->waiters) pthread_cond_broadcast(&c->cv);
            else pthread_cond_destroy(&c->cv), free(c);
        }
    UNLOCK();
    return c ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Event_SignalCondition(void *h) { return cond_op(h, 0); }
API J_STATUS J_Event_ExitCondition(void *h) { return cond_op(h, 1); }
API J_STATUS J_Event_ResetCondition(void *h) { return cond_op(h, 2); }
API J_STATUS J_Event_CloseCondition(void *h) { return cond_op(h, 3); }

/* ------------------------------------------------------------------ registrations */
void sm_ev_push(ev *e, const evq *q)
{
    if (e->qn == QMAX) e->qh = (e->qh + 1) % QMAX, e->qn--;   /* full: the oldest is lost */
    e->q[(e->qh + e->qn++) % QMAX] = *q;
    sm_cond_post(e->cond);
}

static ev *ev_new(int type, void *cond, void **out)
{
    ev *e = sm_new(K_EV, sizeof *e);
    if (e) e->type = type, e->cond = HK(cond) == K_COND ? (uint32_t)HV(cond) : 0;
    *out = e ? OH(e) : NULL;
    return e;
}

static void detach(sess *s, int type)
{
    for (obj *o = sm_objs; o; o = o->next)
        if (o->kind == K_EV && ((ev *)o)->s == s && ((ev *)o)->type == type) ((ev *)o)->s = NULL;
}

API J_STATUS J_Camera_RegisterEvent(void *hCam, EDeviceEventType type, void *cond, void **hEv)
{
    if (!hEv) return J_ERR_INVALID_PARAMETER;
    *hEv = NULL;
    if (type != EVT_CONNECTION && type != EVT_GEV_EVENT_CMD && type != EVT_GEV_EVENTDATA_CMD && type != EVT_ERROR)
        return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    ev *e = NULL;
    if (s) {
        detach(s, type);                           /* one registration per event type */
        if ((e = ev_new(type, cond, hEv))) e->s = s;
    }
    UNLOCK();
    return !s ? J_ERR_INVALID_HANDLE : e ? J_ST_SUCCESS : J_ERR_ERROR;
}

API J_STATUS J_Camera_UnRegisterEvent(void *hCam, EDeviceEventType type)
{
    LOCK();
    sess *s = sm_sess(hCam);
    if (s) detach(s, type);
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

static J_STATUS ds_register(void *hDS, EDeviceEventType type, void *cond, void **hEv)
{
    if (!hEv) return J_ERR_INVALID_PARAMETER;
    *hEv = NULL;
    if (type != EVT_NEW_BUFFER) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    ev *e = NULL;
    if (d) {
        if (d->nbev) d->nbev->d = NULL;
        if ((e = ev_new(type, cond, hEv))) e->d = d;
        d->nbev = e;
    }
    UNLOCK();
    return !d ? J_ERR_INVALID_HANDLE : e ? J_ST_SUCCESS : J_ERR_ERROR;
}

API J_STATUS J_DataStream_RegisterEvent(void *hDS, EDeviceEventType type, void *cond, void **hEv)
{
    return ds_register(hDS, type, cond, hEv);
}

API J_STATUS J_GenTL_DataStream_RegisterEvent(void *hDS, EDeviceEventType type, void **hEv)
{
    return ds_register(hDS, type, NULL, hEv);
}

API J_STATUS J_DataStream_UnRegisterEvent(void *hDS, EDeviceEventType type)
{
    LOCK();
    ds *d = sm_get(hDS, K_DS);
    if (d && type == EVT_NEW_BUFFER && d->nbev) d->nbev->d = NULL, d->nbev = NULL;
    UNLOCK();
    return d ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

/* ------------------------------------------------------------------ reading events */
static void put_buf(DeviceEventData *data, uint32_t *size, buf *b)
{
    uint32_t n = *size;
    sm_put(data, &n, (uint64_t)(uintptr_t)OH(b));
}

static J_STATUS get_data(ev *e, DeviceEventData *data, uint32_t *size)
{
    if (e->type == EVT_NEW_BUFFER) {
        buf *b = e->d ? sm_pop_out(e->d) : NULL;
        if (!b) return J_ERR_NO_DATA;
        put_buf(data, size, b);
        return J_ST_SUCCESS;
    }
    if (!e->qn) return J_ERR_NO_DATA;
    evq q = e->q[e->qh];
    e->qh = (e->qh + 1) % QMAX, e->qn--;
    if (e->type == EVT_CONNECTION) {
        uint32_t n = *size < 4 ? *size : 4;
        memcpy(data, &q.conn, n);
        return J_ST_SUCCESS;
    }
    DeviceEventData_GevEventCmd g = { q.id, q.ch, q.blk, q.ts, q.len, { 0 }, { 0 } };
    memcpy(g.EventData, q.data, q.len);
    memcpy(data, &g, *size < 16u + q.len ? *size : 16u + q.len);
    return J_ST_SUCCESS;
}

API J_STATUS J_Event_GetData(void *hEv, DeviceEventData *data, uint32_t *size)
{
    if (!data || !size || !*size) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ev *e = sm_get(hEv, K_EV);
    J_STATUS r = e ? get_data(e, data, size) : J_ERR_INVALID_HANDLE;
    UNLOCK();
    return r;
}

/* GenTL form: blocks until a buffer is delivered, the timeout (ms) passes or the stream is stopped */
API J_STATUS J_GenTL_Event_GetData(void *hEv, DeviceEventData *data, uint32_t *size, uint64_t timeout)
{
    struct timespec t;
    J_STATUS r;
    if (!data || !size || !*size) return J_ERR_INVALID_PARAMETER;
    LOCK();
    ev *e = sm_get(hEv, K_EV);
    ds *d = e && e->type == EVT_NEW_BUFFER ? e->d : NULL;
    if (!d) {
        r = e ? get_data(e, data, size) : J_ERR_INVALID_HANDLE;
        UNLOCK();
        return r;
    }
    uint32_t ab = d->abort;
    buf *b;
    sm_deadline(&t, timeout > 86400000ull ? 86400000ull : timeout);
    d->waiters++;
    for (r = J_ERR_TIMEOUT;;) {
        if ((b = sm_pop_out(d))) { put_buf(data, size, b), r = J_ST_SUCCESS; break; }
        if (d->dead || d->abort != ab) { r = J_ERR_ABORT; break; }
        if (!timeout || pthread_cond_timedwait(&d->cv, &sm_G, &t) == ETIMEDOUT) {
            if ((b = sm_pop_out(d))) put_buf(data, size, b), r = J_ST_SUCCESS;
            break;
        }
    }
    if (!--d->waiters && d->dead) pthread_cond_broadcast(&d->cv);
    UNLOCK();
    return r;
}

API J_STATUS J_Event_GetInfo(void *hEv, EEventInfoID id, EventInfoData *info, uint32_t *size)
{
    if (!info || !size) return J_ERR_INVALID_PARAMETER;
    if (id != EII_NUM_ENTRYS_IN_QUEUE) return J_ERR_INVALID_PARAMETER;
    if (*size < 4) return J_ERR_INVALID_BUFFER_SIZE;
    LOCK();
    ev *e = sm_get(hEv, K_EV);
    if (e) info->NumEntriesInQueue = e->type == EVT_NEW_BUFFER ? (e->d ? sm_count(e->d, B_OUT) : 0) : e->qn;
    UNLOCK();
    *size = 4;
    return e ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Event_Flush(void *hEv)
{
    LOCK();
    ev *e = sm_get(hEv, K_EV);
    if (e) e->qn = 0;
    UNLOCK();
    return e ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Event_Close(void *hEv)
{
    LOCK();
    ev *e = sm_get(hEv, K_EV);
    if (e) {
        if (e->d && e->d->nbev == e) e->d->nbev = NULL;
        sm_free(e);
    }
    UNLOCK();
    return e ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}
