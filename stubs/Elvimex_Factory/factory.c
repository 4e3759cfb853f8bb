/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: the factory,
   GenTL enumeration, local device and port and the camera functions except
   data streams and chunks (stream.c).

   Discovery: transport layer "ElvimexGevTL" (GigE Vision) has the interfaces "FD::eth0" (filter driver)
   and "SD::eth0" (socket driver), each reaching both GigE cameras; "ElvimexVirtualTL" (generic GenTL)
   has the interface "Elvimex_VirtualIF" with the generic device. A camera id is the composite
   "TL=><tl> , INT=><interface> , DEV=><device>" (a bare device id is accepted too). Identity strings are
   read from the camera's bootstrap registers, so they agree with its features. */
#include "sim.h"
#include <stdio.h>
#include <stdlib.h>

static const struct { const char *id; int gige; } TL[2] = { { "ElvimexGevTL", 1 }, { "ElvimexVirtualTL", 0 } };
static const struct { const char *id; int tl, ncam, cam[2]; } IFS[3] = {
    { "FD::eth0", 0, 2, { 0, 1 } }, { "SD::eth0", 0, 2, { 0, 1 } }, { "Elvimex_VirtualIF", 1, 1, { 2 } } };
#define NIF 3

typedef struct { obj o; uint32_t listed; int forceip; } fac;
static uint32_t if_listed;                                 /* interfaces whose list was read */

/* ------------------------------------------------------------------ helpers */
static int tl_of(void *h) { return HK(h) == K_TL && HV(h) >= 1 && HV(h) <= 2 ? (int)HV(h) - 1 : -1; }
static int if_of(void *h) { return HK(h) == K_IF && HV(h) >= 1 && HV(h) <= NIF ? (int)HV(h) - 1 : -1; }

static int if_index(int tl, uint32_t k)                    /* global index of the k-th interface of a TL */
{
    for (int i = 0; i < NIF; i++)
        if (IFS[i].tl == tl && !k--) return i;
    return -1;
}

static cam *dev_on(int itf, const char *name, size_t len)
{
    for (int k = 0; itf >= 0 && k < IFS[itf].ncam; k++) {
        cam *c = &sm_cams[IFS[itf].cam[k]];
        if (strlen(c->devid) == len && !strncmp(c->devid, name, len)) return c;
    }
    return NULL;
}

/* "TL=>a , INT=>b , DEV=>c" -> camera and interface index */
static cam *parse_id(const char *id, int *itf)
{
    const char *t, *i, *d;
    *itf = -1;
    if (!id) return NULL;
    if ((t = strstr(id, "TL=>")) && (i = strstr(id, " , INT=>")) && (d = strstr(id, " , DEV=>")) && t < i && i < d) {
        for (int k = 0; k < NIF; k++) {
            const char *tl = TL[IFS[k].tl].id, *nm = IFS[k].id;
            if (strlen(tl) == (size_t)(i - t - 4) && !strncmp(tl, t + 4, i - t - 4) && strlen(nm) == (size_t)(d - i - 8) &&
                !strncmp(nm, i + 8, d - i - 8))
                return *itf = k, dev_on(k, d + 8, strlen(d + 8));
        }
        return NULL;
    }
    for (int k = 0; k < NIF; k++) {
        cam *c = dev_on(k, id, strlen(id));
        if (c) return *itf = k, c;
    }
    return NULL;
}

static J_STATUS info(cam *c, int itf, int type, char *b, uint32_t *size)
{
    char t[64];
    switch (type) {
    case CI_Manufacturer: snprintf(t, sizeof t, "%.32s", (char *)c->reg + 0x48); break;
    case CI_ModelName: snprintf(t, sizeof t, "%.32s", (char *)c->reg + 0x68); break;
    case CI_UserName: snprintf(t, sizeof t, "%.16s", (char *)c->reg + 0xE8); break;
    case CI_SerialNumber: snprintf(t, sizeof t, "%.16s", (char *)c->reg + 0xD8); break;
    case CI_InterfaceID: snprintf(t, sizeof t, "%s", IFS[itf].id); break;
    case CI_IPAddress: {
        uint32_t ip = sm_rd(c, 0x24, 4);
        if (!c->gige) return J_ERR_NOT_AVAILABLE;
        snprintf(t, sizeof t, "%u.%u.%u.%u", ip >> 24, ip >> 16 & 255, ip >> 8 & 255, ip & 255);
        break;
    }
    case CI_MACAddress: {
        uint64_t m = sm_rd(c, 0x08, 8);
        if (!c->gige) return J_ERR_NOT_AVAILABLE;
        snprintf(t, sizeof t, "%02X-%02X-%02X-%02X-%02X-%02X", (int)(m >> 40 & 255), (int)(m >> 32 & 255),
                 (int)(m >> 24 & 255), (int)(m >> 16 & 255), (int)(m >> 8 & 255), (int)(m & 255));
        break;
    }
    default: return J_ERR_INVALID_PARAMETER;
    }
    return sm_sout(b, size, t);
}

/* ------------------------------------------------------------------ A. factory */
API J_STATUS J_Factory_Open(const char *reg, void **h)
{
    (void)reg;
    if (!h) return J_ERR_INVALID_PARAMETER;
    LOCK();
    fac *f = sm_new(K_FAC, sizeof *f);
    if (f) f->forceip = 1, if_listed = 0;
    *h = f ? OH(f) : NULL;
    UNLOCK();
    return f ? J_ST_SUCCESS : J_ERR_ERROR;
}

API J_STATUS J_Factory_Close(void *h)
{
    cblist l = { 0 };
    LOCK();
    fac *f = sm_get(h, K_FAC);
    if (f) {
        uint32_t id = f->o.id;
        sm_free(f);
        for (obj *o = sm_objs; o;) {                   /* cameras opened through it are closed too */
            if (o->kind == K_CAM && ((sess *)o)->fac == id) {
                sm_sess_close((sess *)o, &l);
                o = sm_objs;
            } else
                o = o->next;
        }
    }
    UNLOCK();
    sm_cb_run(&l);
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Factory_GetInfo(EFactoryInfoType type, char *b, int32_t *size)
{
    static const char *S[4] = { "1.0.0 (simulated)", __DATE__, __TIME__, "Elvimex (simulated SDK and cameras)" };
    if (!size || *size <= 0 || type < 0 || type > 3) return J_ERR_INVALID_PARAMETER;
    uint32_t n = *size;
    J_STATUS r = sm_sout(b, &n, S[type]);
    *size = n;
    return r;
}

API J_STATUS J_Factory_EnableForceIp(void *h, uint32_t on)
{
    LOCK();
    fac *f = sm_get(h, K_FAC);
    if (f) f->forceip = on != 0;
    UNLOCK();
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Factory_UpdateCameraList(void *h, int32_t *changed)
{
    LOCK();
    fac *f = sm_get(h, K_FAC);
    if (f && changed) *changed = !f->listed;
    if (f) f->listed = 1;
    UNLOCK();
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Factory_GetNumOfCameras(void *h, uint32_t *num)
{
    if (!num) return J_ERR_INVALID_PARAMETER;
    LOCK();
    fac *f = sm_get(h, K_FAC);
    *num = 0;
    for (int k = 0; f && k < NIF; k++) *num += IFS[k].ncam;
    UNLOCK();
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Factory_GetCameraInfo(void *h, const char *id, ECameraInfoType type, char *b, uint32_t *size)
{
    int itf;
    J_STATUS r;
    LOCK();
    cam *c = parse_id(id, &itf);
    r = !sm_get(h, K_FAC) ? J_ERR_INVALID_HANDLE : !c ? J_ERR_INVALID_ID : info(c, itf, type, b, size);
    UNLOCK();
    return r;
}

API J_STATUS J_Factory_SendActionCommand(void *h, uint32_t key, uint32_t group, uint32_t mask, void *acks, uint32_t *num)
{
    static uint16_t req;
    uint32_t n = 0, max = acks && num ? *num : 0;
    LOCK();
    fac *f = sm_get(h, K_FAC);
    req = req == 0xFFFF ? 1 : req + 1;
    for (int k = 0; f && k < NCAM; k++) {
        cam *c = &sm_cams[k];
        if (!c->gige || (uint32_t)sm_val(c, X_DKEY) != key || (uint32_t)sm_val(c, X_GKEY) != group ||
            !((uint32_t)sm_val(c, X_GMASK) & mask))
            continue;
        if (n < max) {                                 /* GVCP ACTION_ACK as received: network byte order */
            uint8_t *a = (uint8_t *)acks + 12 * n++;
            uint8_t ack[12] = { 0, 0, 0x01, 0x01, 0, 0, req >> 8, req & 255, c->ip[0], c->ip[1], c->ip[2], c->ip[3] };
            memcpy(a, ack, 12);
        }
    }
    UNLOCK();
    if (f && num) *num = n;
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

/* ------------------------------------------------------------------ B. GenTL enumeration */
API J_STATUS J_GenTL_GetNumberOfTransportLayers(void *h, uint32_t *num)
{
    if (!num) return J_ERR_INVALID_PARAMETER;
    LOCK();
    fac *f = sm_get(h, K_FAC);
    UNLOCK();
    *num = f ? 2 : 0;
    return f ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_GenTL_GetTransportLayerByIndex(void *h, uint32_t k, void **hTL, char *id, uint32_t size)
{
    if (!hTL) return J_ERR_INVALID_PARAMETER;
    *hTL = NULL;
    LOCK();
    fac *f = sm_get(h, K_FAC);
    UNLOCK();
    if (!f) return J_ERR_INVALID_HANDLE;
    if (k >= 2) return J_ERR_INVALID_PARAMETER;
    *hTL = MKH(K_TL, k + 1);
    return id ? sm_sout(id, &size, TL[k].id) : J_ST_SUCCESS;
}

API J_STATUS J_Is_GigE_Transport_Layer(void *hTL, int32_t *res)
{
    int t = tl_of(hTL);
    if (t < 0) return J_ERR_INVALID_HANDLE;
    if (res) *res = TL[t].gige;
    return res ? J_ST_SUCCESS : J_ERR_INVALID_PARAMETER;
}

API J_STATUS J_GenTL_TLGetNumInterfaces(void *hTL, uint32_t *num)
{
    int t = tl_of(hTL);
    if (t < 0) return J_ERR_INVALID_HANDLE;
    if (!num) return J_ERR_INVALID_PARAMETER;
    *num = 0;
    for (int k = 0; k < NIF; k++) *num += IFS[k].tl == t;
    return J_ST_SUCCESS;
}

API J_STATUS J_GenTL_TLGetInterfaceID(void *hTL, uint32_t k, char *b, uint32_t *size)
{
    int t = tl_of(hTL), i = t < 0 ? -1 : if_index(t, k);
    if (t < 0) return J_ERR_INVALID_HANDLE;
    return i < 0 ? J_ERR_INVALID_PARAMETER : sm_sout(b, size, IFS[i].id);
}

API J_STATUS J_GenTL_GetInterfaceLayerByIndex(void *hTL, uint32_t k, void **hIF)
{
    int t = tl_of(hTL), i = t < 0 ? -1 : if_index(t, k);
    if (!hIF) return J_ERR_INVALID_PARAMETER;
    *hIF = i < 0 ? NULL : MKH(K_IF, i + 1);
    return t < 0 ? J_ERR_INVALID_HANDLE : i < 0 ? J_ERR_INVALID_PARAMETER : J_ST_SUCCESS;
}

API J_STATUS J_GenTL_IFUpdateDeviceList(void *hIF, int32_t *changed, uint64_t timeout)
{
    (void)timeout;
    int i = if_of(hIF);
    if (i < 0) return J_ERR_INVALID_HANDLE;
    LOCK();
    if (changed) *changed = !(if_listed & 1u << i);
    if_listed |= 1u << i;
    UNLOCK();
    return J_ST_SUCCESS;
}

API J_STATUS J_GenTL_IFGetNumDevices(void *hIF, uint32_t *num)
{
    int i = if_of(hIF);
    if (i < 0) return J_ERR_INVALID_HANDLE;
    if (!num) return J_ERR_INVALID_PARAMETER;
    *num = IFS[i].ncam;
    return J_ST_SUCCESS;
}

API J_STATUS J_GenTL_IFGetDeviceName(void *hIF, uint32_t k, char *b, uint32_t *size)
{
    int i = if_of(hIF);
    if (i < 0) return J_ERR_INVALID_HANDLE;
    if (k >= (uint32_t)IFS[i].ncam) return J_ERR_INVALID_PARAMETER;
    return sm_sout(b, size, sm_cams[IFS[i].cam[k]].devid);
}

API J_STATUS J_GenTL_IFGetDeviceInfoString(void *hTL, void *hIF, const char *name, ECameraInfoType type, char *b, uint32_t *size)
{
    int t = tl_of(hTL), i = if_of(hIF);
    if (t < 0 || i < 0 || IFS[i].tl != t) return J_ERR_INVALID_HANDLE;
    LOCK();
    cam *c = name ? dev_on(i, name, strlen(name)) : NULL;
    J_STATUS r = c ? info(c, i, type, b, size) : J_ERR_INVALID_ID;
    UNLOCK();
    return r;
}

API J_STATUS J_GenTL_IFClose(void *hTL, void *hIF)
{
    int t = tl_of(hTL), i = if_of(hIF);
    return t < 0 || i < 0 || IFS[i].tl != t ? J_ERR_INVALID_HANDLE : J_ST_SUCCESS;
}

/* ------------------------------------------------------------------ B. local device and port */
API J_STATUS J_GenTL_DevGetPort(void *hDev, void **hPort)
{
    if (!hPort) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hDev);
    *hPort = s ? MKH(K_PORT, s->o.id) : NULL;
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

static J_STATUS sess_ok(void *h)
{
    LOCK();
    sess *s = sm_sess(h);
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_GenTL_GetNumPortURLs(void *h, uint32_t *num)
{
    J_STATUS r = sess_ok(h);
    if (!r && num) *num = 1;                             /* one XML description: the simulated feature tree */
    return num ? r : J_ERR_INVALID_PARAMETER;
}

API J_STATUS J_GenTL_GetPortURLInfo(void *h, uint32_t k)
{
    J_STATUS r = sess_ok(h);
    return r ? r : k ? J_ERR_INVALID_PARAMETER : J_ST_SUCCESS;
}

API J_STATUS J_GenTL_GigE_CreateEvents(void *h) { return sess_ok(h); }

/* node lookup shared by the camera (remote tree) and the local device (local tree) */
static J_STATUS byname(void *h, const char *name, void **out, int local)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    *out = NULL;
    LOCK();
    sess *s = sm_sess(h);
    int i = s ? sm_find(s->c, name, local) : -1;
    if (s && i >= 0) *out = MKH(K_NODE, (uint64_t)s->o.id << 16 | i);
    UNLOCK();
    return !s ? J_ERR_INVALID_HANDLE : i < 0 ? J_ERR_INVALID_PARAMETER : J_ST_SUCCESS;
}

static J_STATUS subs(void *h, const char *parent, uint32_t k, uint32_t *num, void **out, int local)
{
    J_STATUS r = J_ST_SUCCESS;
    uint32_t cnt = 0;
    if (out) *out = NULL;
    LOCK();
    sess *s = sm_sess(h);
    int p = s ? sm_find(s->c, parent, local) : -1;
    if (!s) r = J_ERR_INVALID_HANDLE;
    else if (p < 0) r = J_ERR_INVALID_PARAMETER;
    else {
        for (int i = 0; i < s->c->nn; i++) {
            if (s->c->n[i].parent != p || s->c->n[i].type == NT_IEnumEntry) continue;
            if (out && cnt == k) *out = MKH(K_NODE, (uint64_t)s->o.id << 16 | i);
            cnt++;
        }
        if (num) *num = cnt;
        if (out && !*out) r = J_ERR_INVALID_PARAMETER;
    }
    UNLOCK();
    return r;
}

API J_STATUS J_GenTL_GetNodeByName(void *h, const char *name, void **out) { return byname(h, name, out, 1); }
API J_STATUS J_GenTL_GetNumOfSubFeatures(void *h, const char *name, uint32_t *num)
{
    return num ? subs(h, name, 0, num, NULL, 1) : J_ERR_INVALID_PARAMETER;
}
API J_STATUS J_GenTL_GetSubFeatureByIndex(void *h, const char *name, uint32_t k, void **out)
{
    return out ? subs(h, name, k, NULL, out, 1) : J_ERR_INVALID_PARAMETER;
}

/* ------------------------------------------------------------------ C. camera */
API J_STATUS J_Camera_OpenEx(void *h, const char *id, void **hCam, EDeviceAccessFlags flags, uint32_t mcip, uint32_t url)
{
    (void)mcip;
    int itf;
    J_STATUS r = J_ST_SUCCESS;
    if (!hCam) return J_ERR_INVALID_PARAMETER;
    *hCam = NULL;
    LOCK();
    fac *f = sm_get(h, K_FAC);
    cam *c = parse_id(id, &itf);
    int acc = flags == DAF_ReadOnly || flags == DAF_Exclusive ? flags : DAF_Control;
    if (!f) r = J_ERR_INVALID_HANDLE;
    else if (!c) r = J_ERR_INVALID_ID;
    else if (url) r = J_ERR_INVALID_PARAMETER;
    else if (c->excl || (acc != DAF_ReadOnly && c->ctrl) || (acc == DAF_Exclusive && c->nsess)) r = J_ERR_ACCESS_DENIED;
    sess *s = r ? NULL : sm_new(K_CAM, sizeof *s);
    if (s) {
        s->c = c, s->access = acc, s->fac = f->o.id;
        s->cb = calloc(c->nn, sizeof *s->cb), s->imp_am = calloc(c->nn, 1), s->imp_vis = calloc(c->nn, 1);
        c->nsess++;
        if (acc != DAF_ReadOnly) c->ctrl = 1;
        if (acc == DAF_Exclusive) c->excl = 1;
        *hCam = OH(s);
    } else if (!r)
        r = J_ERR_ERROR;
    UNLOCK();
    return r;
}

API J_STATUS J_Camera_GetLocalDeviceHandle(void *hCam, void **hDev)
{
    if (!hDev) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    *hDev = s ? MKH(K_DEV, s->o.id) : NULL;
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Camera_Close(void *hCam)
{
    cblist l = { 0 };
    LOCK();
    sess *s = sm_sess(hCam);
    if (s) sm_sess_close(s, &l);
    UNLOCK();
    sm_cb_run(&l);
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Camera_GetConfigInfo(void *hCam, EConfInfoType type, char *b, uint32_t *size)
{
    char t[128];
    LOCK();
    sess *s = sm_sess(hCam);
    cam *c = s ? s->c : NULL;
    uint32_t hsh = 2166136261u;                          /* GUIDs derived from the model name */
    for (const char *p = c ? c->model : ""; *p; p++) hsh = (hsh ^ (uint8_t)*p) * 16777619u;
    switch (c ? type : -1) {
    case CONF_ModelName: snprintf(t, sizeof t, "%s", c->model); break;
    case CONF_VendorName: snprintf(t, sizeof t, "%s", c->vendor); break;
    case CONF_ToolTip:
        snprintf(t, sizeof t, "Simulated %s %s camera", c->bayer ? "Bayer colour" : "monochrome", c->gige ? "GigE Vision" : "USB3 Vision");
        break;
    case CONF_StandardNameSpace: snprintf(t, sizeof t, "%s", c->gige ? "GEV" : "USB"); break;
    case CONF_GenApiVersion: snprintf(t, sizeof t, "3.1"); break;
    case CONF_SchemaVersion: snprintf(t, sizeof t, "1.1.0"); break;
    case CONF_DeviceVersion: snprintf(t, sizeof t, "%.32s", (char *)c->reg + 0x88); break;
    case CONF_ProductGuid:
    case CONF_VersionGuid: snprintf(t, sizeof t, "%08X-%04X-4000-8000-%012X", hsh, type, c->idx + 1); break;
    default: t[0] = 0;
    }
    UNLOCK();
    if (!s) return J_ERR_INVALID_HANDLE;
    if (type < CONF_ModelName || type > CONF_VersionGuid) return J_ERR_INVALID_PARAMETER;
    return sm_sout(b, size, t);
}

API J_STATUS J_Camera_GetNumOfNodes(void *hCam, uint32_t *num)
{
    if (!num) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    if (s) *num = s->c->nremote;
    UNLOCK();
    return s ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

API J_STATUS J_Camera_GetNodeByIndex(void *hCam, uint32_t k, void **out)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    int ok = s && k < (uint32_t)s->c->nremote;
    *out = ok ? MKH(K_NODE, (uint64_t)s->o.id << 16 | k) : NULL;
    UNLOCK();
    return !s ? J_ERR_INVALID_HANDLE : ok ? J_ST_SUCCESS : J_ERR_INVALID_PARAMETER;
}

API J_STATUS J_Camera_GetNodeByName(void *hCam, const char *name, void **out) { return byname(hCam, name, out, 0); }
API J_STATUS J_Camera_GetNumOfSubFeatures(void *hCam, const char *parent, uint32_t *num)
{
    return num ? subs(hCam, parent, 0, num, NULL, 0) : J_ERR_INVALID_PARAMETER;
}
API J_STATUS J_Camera_GetSubFeatureByIndex(void *hCam, const char *parent, uint32_t k, void **out)
{
    return out ? subs(hCam, parent, k, NULL, out, 0) : J_ERR_INVALID_PARAMETER;
}

API J_STATUS J_Camera_InvalidateNodes(void *hCam) { return sess_ok(hCam); }

API J_STATUS J_Camera_GetValueInt64(void *hCam, const char *name, int64_t *v)
{
    J_STATUS r;
    if (!v) return J_ERR_INVALID_PARAMETER;
    LOCK();
    sess *s = sm_sess(hCam);
    int i = s ? sm_find(s->c, name, 0) : -1;
    r = !s ? J_ERR_INVALID_HANDLE : i < 0 ? J_ERR_INVALID_PARAMETER : sm_geti(s, i, v);
    UNLOCK();
    return r;
}

/* register writes: the bootstrap area is read-only except the user-defined name, keys and stream
   channel registers; everything else in the 64 KiB space reads back what was written */
static int reg_writable(uint32_t a, uint32_t n)
{
    for (uint32_t x = a; x < a + n; x++)
        if (x < 0x0A00 && !(x >= 0xE8 && x < 0xF8) && !(x >= 0x90C && x < 0x910)) return 0;
    return 1;
}

static J_STATUS rw(void *hCam, int64_t addr, void *data, uint32_t *size, int write)
{
    J_STATUS r = J_ST_SUCCESS;
    if (!data || !size || !*size) return J_ERR_INVALID_PARAMETER;
    if (addr < 0 || addr + *size > REGSZ) return J_ERR_INVALID_ADDRESS;
    LOCK();
    sess *s = sm_sess(hCam);
    if (!s) r = J_ERR_INVALID_HANDLE;
    else if (!write) memcpy(data, s->c->reg + addr, *size);
    else if (s->access == DAF_ReadOnly || !reg_writable(addr, *size)) r = J_ERR_ACCESS_DENIED;
    else memcpy(s->c->reg + addr, data, *size);
    UNLOCK();
    return r;
}

API J_STATUS J_Camera_ReadData(void *hCam, int64_t addr, void *data, uint32_t *size) { return rw(hCam, addr, data, size, 0); }
API J_STATUS J_Camera_WriteData(void *hCam, int64_t addr, void *data, uint32_t *size) { return rw(hCam, addr, data, size, 1); }

API J_STATUS J_Camera_GetNumOfDataStreams(void *hCam, uint32_t *num)
{
    J_STATUS r = sess_ok(hCam);
    if (!r && num) *num = 1;
    return num ? r : J_ERR_INVALID_PARAMETER;
}
