/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: the device model.
   Builds the three simulated devices (register space, feature tree, local-device tree) and implements
   feature reads, writes and commands, access modes, GenICam error texts, camera events and node
   callbacks. Everything here runs with sm_G held unless said otherwise. */
#include "sim.h"
#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>
#include <time.h>

pthread_mutex_t sm_G = PTHREAD_MUTEX_INITIALIZER;
cam sm_cams[NCAM];

/* ------------------------------------------------------------------ objects */
obj *sm_objs;
static uint32_t serial;

void *sm_new(int kind, size_t size)
{
    obj *o = calloc(1, size);
    if (!o) return NULL;
    o->kind = kind;
    o->id = ++serial ? serial : ++serial;
    o->next = sm_objs;
    sm_objs = o;
    return o;
}

void sm_unlink(void *p)
{
    for (obj **o = &sm_objs; *o; o = &(*o)->next)
        if (*o == p) { *o = ((obj *)p)->next; return; }
}

void sm_free(void *p)
{
    sm_unlink(p);
    free(p);
}

void *sm_get(void *h, int kind)
{
    if (!h || HK(h) != kind) return NULL;
    for (obj *o = sm_objs; o; o = o->next)
        if (o->kind == kind && o->id == HV(h)) return o;
    return NULL;
}

sess *sm_sess(void *h)
{
    int k = HK(h);
    if (k != K_CAM && k != K_DEV && k != K_PORT) return NULL;
    return sm_get(MKH(K_CAM, HV(h)), K_CAM);
}

/* ------------------------------------------------------------------ errors and strings */
static __thread GenICamErrorInfo terr;
static GenICamErrorInfo sm_lasterr;

J_STATUS sm_gerr(const node *n, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(terr.Description, sizeof terr.Description, fmt, ap);
    va_end(ap);
    snprintf(terr.NodeName, sizeof terr.NodeName, "%s", n ? n->name : "");
    sm_lasterr = terr;
    return J_ERR_GENICAM_ERROR;
}

API J_STATUS J_Factory_GetGenICamErrorInfo(GenICamErrorInfo *info)
{
    if (!info) return J_ERR_INVALID_PARAMETER;
    LOCK();
    *info = terr.Description[0] ? terr : sm_lasterr;
    UNLOCK();
    return J_ST_SUCCESS;
}

J_STATUS sm_sout(char *b, uint32_t *size, const char *s)
{
    if (!b || !size || !*size) return J_ERR_INVALID_PARAMETER;
    size_t n = strlen(s ? s : "");
    if (n > *size - 1) n = *size - 1;
    memcpy(b, s ? s : "", n);
    b[n] = 0;
    *size = n + 1;
    return J_ST_SUCCESS;
}

void sm_put(void *dst, uint32_t *size, uint64_t v)
{
    uint32_t n = *size < 8 ? *size : 8;
    for (uint32_t i = 0; i < n; i++) ((uint8_t *)dst)[i] = v >> (8 * i);
    *size = n;
}

/* ------------------------------------------------------------------ registers */
uint64_t sm_rd(cam *c, uint32_t a, int len)
{
    uint64_t v = 0;
    for (int i = 0; i < len && a + i < REGSZ; i++) v = v << 8 | c->reg[a + i];
    return v;
}

void sm_wr(cam *c, uint32_t a, int len, uint64_t v)
{
    for (int i = len - 1; i >= 0; i--, v >>= 8)
        if (a + i < REGSZ) c->reg[a + i] = v;
}

static void wrstr(cam *c, uint32_t a, int len, const char *s)
{
    memset(c->reg + a, 0, len);
    memcpy(c->reg + a, s, strnlen(s, len));
}

/* ------------------------------------------------------------------ building the devices */
static cam *B;

static int add(const char *name, int type, int am, int parent, const char *tip)
{
    node *n = &B->n[B->nn];
    n->name = strdup(name);
    n->type = type, n->am = am, n->parent = parent, n->tip = tip, n->sel = -1;
    n->vis = VIS_Beginner, n->ns = NS_Standard, n->unit = "", n->rep = "";
    n->flags = B->nremote ? F_LOCAL : 0;
    return B->nn++;
}
#define N(i) (&B->n[i])
static int cat(const char *name, int parent, const char *tip) { return add(name, NT_ICategory, AM_RO, parent, tip); }

static int inode(int p, const char *name, int am, int64_t mn, int64_t mx, int64_t inc, int64_t def, const char *tip)
{
    int i = add(name, NT_IInteger, am, p, tip);
    node *n = N(i);
    n->min = mn, n->max = mx, n->inc = inc, n->rep = "Linear";
    for (int k = 0; k < 4; k++) n->iv[k] = def;
    return i;
}

static int fnode(int p, const char *name, double mn, double mx, double def, const char *unit, const char *tip)
{
    int i = add(name, NT_IFloat, AM_RW, p, tip);
    node *n = N(i);
    n->fmin = mn, n->fmax = mx, n->unit = unit, n->rep = "Linear", n->prec = 2, n->flags |= F_STREAM;
    for (int k = 0; k < 4; k++) n->dv[k] = def;
    return i;
}

static int enode(int p, const char *name, int am, const char *tip) { return add(name, NT_IEnumeration, am, p, tip); }

static int ent(int e, const char *name, const char *disp, int64_t v, int isdef)
{
    char full[160];
    snprintf(full, sizeof full, "EnumEntry_%s_%s", N(e)->name, name);
    int i = add(full, NT_IEnumEntry, AM_RO, e, disp);
    N(i)->min = v, N(i)->disp = disp;
    if (isdef) for (int k = 0; k < 4; k++) N(e)->iv[k] = v;
    return i;
}

static int snode(int p, const char *name, int am, uint32_t addr, uint32_t len, const char *tip)
{
    int i = add(name, NT_IStringReg, am, p, tip);
    N(i)->addr = addr, N(i)->len = len;
    return i;
}

static int cmd(int p, const char *name, int sp, const char *tip)
{
    int i = add(name, NT_ICommand, AM_WO, p, tip);
    N(i)->sp = sp;
    return i;
}

static int bnode(int p, const char *name, const char *tip)
{
    int i = add(name, NT_IBoolean, AM_RW, p, tip);
    N(i)->flags |= F_STREAM;
    return i;
}

static const struct { const char *name; uint64_t v; } PF_MONO[] = {
    { "Mono8", 0x01080001 }, { "Mono10", 0x01100003 }, { "Mono12", 0x01100005 }, { "Mono16", 0x01100007 } },
    PF_BAYER[] = { { "BayerRG8", 0x01080009 }, { "BayerRG10", 0x0110000D }, { "BayerRG12", 0x01100011 },
                   { "BayerRG16", 0x0110002F } };
static const char *EVNAME[EV_N] = { "AcquisitionStart", "AcquisitionEnd", "FrameStart" };

static void build(cam *c)
{
    B = c;
    c->n = calloc(160, sizeof(node));
    int root = cat("Root", -1, "Root of the feature tree");
    int dc = cat("DeviceControl", root, "Device information and control");
    int ifc = cat("ImageFormatControl", root, "Image size, position and pixel format");
    int ac = cat("AcquisitionControl", root, "Acquisition mode, start, stop, frame rate and exposure");
    int anc = cat("AnalogControl", root, "Gain");
    int tlc = cat("TransportLayerControl", root, "Payload and transport settings");
    int evc = c->gige ? cat("EventControl", root, "Camera events and their data") : -1;
    int chc = cat("ChunkDataControl", root, "Chunk data appended to each frame");
    int acc = c->gige ? cat("ActionControl", root, "Action command keys") : -1;
    int i;

    snode(dc, "DeviceVendorName", AM_RO, 0x48, 32, "Name of the manufacturer");
    snode(dc, "DeviceModelName", AM_RO, 0x68, 32, "Model name of the device");
    snode(dc, "DeviceVersion", AM_RO, 0x88, 32, "Version of the device");
    snode(dc, "DeviceSerialNumber", AM_RO, 0xD8, 16, "Serial number of the device");
    i = snode(dc, "DeviceUserID", AM_RW, 0xE8, 16, "User-programmable device name (at most 16 characters)");
    N(i)->flags |= F_STREAM;
    cmd(dc, "DeviceReset", SP_RESET, "Resets the device; it disconnects and connects again");
    i = add("UserRegister", NT_IRegister, AM_RW, dc, "16 bytes of user memory in the register space");
    N(i)->addr = 0xB000, N(i)->len = 16, N(i)->ns = NS_Custom, N(i)->vis = VIS_Guru;
    i = add("UserFloats", NT_IFloatReg, AM_RW, dc, "Two doubles of user memory in the register space");
    N(i)->addr = 0xB010, N(i)->len = 16, N(i)->ns = NS_Custom, N(i)->vis = VIS_Guru;

    inode(ifc, "SensorWidth", AM_RO, c->sensw, c->sensw, 1, c->sensw, "Width of the sensor in pixels");
    inode(ifc, "SensorHeight", AM_RO, c->sensh, c->sensh, 1, c->sensh, "Height of the sensor in pixels");
    c->ix[X_W] = i = inode(ifc, "Width", AM_RW, 16, c->sensw, 8, c->sensw, "Width of the image in pixels");
    N(i)->sp = SP_W, N(i)->flags |= F_LOCK | F_STREAM;
    c->ix[X_H] = i = inode(ifc, "Height", AM_RW, 16, c->sensh, 2, c->sensh, "Height of the image in pixels");
    N(i)->sp = SP_H, N(i)->flags |= F_LOCK | F_STREAM;
    c->ix[X_OX] = i = inode(ifc, "OffsetX", AM_RW, 0, 0, 8, 0, "Horizontal offset of the image on the sensor");
    N(i)->sp = SP_OX, N(i)->flags |= F_STREAM, N(i)->vis = VIS_Expert;
    c->ix[X_OY] = i = inode(ifc, "OffsetY", AM_RW, 0, 0, 2, 0, "Vertical offset of the image on the sensor");
    N(i)->sp = SP_OY, N(i)->flags |= F_STREAM, N(i)->vis = VIS_Expert;
    c->ix[X_PF] = i = enode(ifc, "PixelFormat", AM_RW, "Format of the pixels delivered by the camera");
    N(i)->flags |= F_LOCK | F_STREAM;
    for (int k = 0; k < 4; k++)
        ent(i, c->bayer ? PF_BAYER[k].name : PF_MONO[k].name, NULL, c->bayer ? PF_BAYER[k].v : PF_MONO[k].v, !k);
    if (c->bayer) ent(i, "Mono8", NULL, PF_MONO[0].v, 0);      /* on-camera luminance, as colour cameras have */
    if (c->bayer) ent(i, "RGBa8", NULL, 0x02200016, 0);        /* colour with a fourth (alpha) plane */
    c->ix[X_REVX] = bnode(ifc, "ReverseX", "Mirrors the image horizontally");

    c->ix[X_MODE] = i = enode(ac, "AcquisitionMode", AM_RW, "Number of frames one AcquisitionStart delivers");
    N(i)->flags |= F_STREAM;
    ent(i, "SingleFrame", "Single Frame", 0, 0);
    ent(i, "MultiFrame", "Multi Frame", 1, 0);
    ent(i, "Continuous", NULL, 2, 1);
    c->ix[X_COUNT] = i = inode(ac, "AcquisitionFrameCount", AM_RW, 1, 65535, 1, 10, "Frames per acquisition in MultiFrame mode");
    N(i)->flags |= F_STREAM, N(i)->rep = "PureNumber";
    cmd(ac, "AcquisitionStart", SP_START, "Starts the acquisition of frames");
    cmd(ac, "AcquisitionStop", SP_STOP, "Stops the acquisition of frames");
    c->ix[X_FPS] = fnode(ac, "AcquisitionFrameRate", 1, 100, c->bayer ? 25 : 30, "Hz", "Frame rate of the acquisition");
    N(c->ix[X_FPS])->vis = VIS_Expert;
    c->ix[X_EXP] = i = fnode(ac, "ExposureTime", 10, 1000000, 10000, "us", "Exposure time of each frame");
    N(i)->prec = 1, N(i)->rep = "Logarithmic";

    int gs = enode(anc, "GainSelector", AM_RW, "Selects which gain Gain controls");
    N(gs)->flags |= F_STREAM;
    ent(gs, "All", NULL, 0, 1);
    if (c->bayer) ent(gs, "Red", NULL, 1, 0), ent(gs, "Green", NULL, 2, 0), ent(gs, "Blue", NULL, 3, 0);
    c->ix[X_GAIN] = i = fnode(anc, "Gain", 0, 24, 0, "dB", "Gain of the channel chosen by GainSelector");
    N(i)->sel = gs, N(i)->finc = 0.1, N(i)->prec = 1, N(i)->dv[0] = 0;

    i = inode(tlc, "PayloadSize", AM_RO, 0, INT32_MAX, 1, 0, "Bytes per frame in the stream (image and chunks)");
    N(i)->sp = SP_PAYLOAD, N(i)->flags |= F_VOL, N(i)->unit = "B", N(i)->vis = VIS_Expert;
    if (c->gige) {
        int mbps = c->bayer ? 2500 : 1000;
        i = inode(tlc, "GevLinkSpeed", AM_RO, mbps, mbps, 1, mbps, "Speed of the network link");
        N(i)->unit = "Mbps", N(i)->vis = VIS_Expert;
        i = inode(tlc, "GevSCPSPacketSize", AM_RW, 576, 9000, 4, 1500, "Size of the stream packets (register 0x0D04)");
        N(i)->addr = 0xD04, N(i)->len = 4, N(i)->unit = "B", N(i)->vis = VIS_Expert, N(i)->flags |= F_STREAM;
        i = inode(tlc, "GevSCPD", AM_RW, 0, 100000, 1, 0, "Delay between stream packets in timestamp ticks (register 0x0D08)");
        N(i)->addr = 0xD08, N(i)->len = 4, N(i)->vis = VIS_Expert, N(i)->flags |= F_STREAM;
        i = inode(tlc, "GevTimestampTickFrequency", AM_RO, 0, INT64_MAX, 1, 0, "Timestamp ticks per second (register 0x093C)");
        N(i)->addr = 0x93C, N(i)->len = 8, N(i)->unit = "Hz", N(i)->vis = VIS_Guru;
        i = inode(tlc, "GevCurrentIPAddress", AM_RO, 0, 0xFFFFFFFF, 1, 0, "Current IP address (register 0x0024)");
        N(i)->addr = 0x24, N(i)->len = 4, N(i)->rep = "IPV4Address", N(i)->vis = VIS_Expert;
        i = inode(tlc, "GevMACAddress", AM_RO, 0, 0xFFFFFFFFFFFFll, 1, 0, "MAC address (registers 0x0008, 0x000C)");
        N(i)->addr = 0x08, N(i)->len = 8, N(i)->rep = "MACAddress", N(i)->vis = VIS_Expert;

        int es = enode(evc, "EventSelector", AM_RW, "Selects the event EventNotification controls");
        N(es)->vis = VIS_Expert, N(es)->flags |= F_STREAM;
        for (int k = 0; k < EV_N; k++) ent(es, EVNAME[k], NULL, EVID_BASE + k, !k);
        c->ix[X_EVNOT] = i = enode(evc, "EventNotification", AM_RW, "Sends the selected event to the host or not");
        N(i)->sel = es, N(i)->vis = VIS_Expert, N(i)->flags |= F_STREAM;
        ent(i, "Off", NULL, 0, 1), ent(i, "On", NULL, 1, 0);
        static const char *FLD[3] = { "", "Timestamp", "FrameID" };
        static const char *FTIP[3] = { "Event id of the last %s event", "Timestamp of the last %s event",
                                       "Frame id of the last %s event" };
        for (int k = 0; k < EV_N; k++)
            for (int f = 0; f < 3; f++) {
                char nm[64], tip[64];
                snprintf(nm, sizeof nm, "Event%s%s", EVNAME[k], FLD[f]);
                snprintf(tip, sizeof tip, FTIP[f], EVNAME[k]);
                i = inode(evc, nm, AM_RO, 0, INT64_MAX, 1, 0, strdup(tip));
                N(i)->sp = SP_EV, N(i)->arg = k * 3 + f, N(i)->flags |= F_VOL, N(i)->vis = VIS_Expert;
                N(i)->rep = f == 0 ? "HexNumber" : "PureNumber";
            }
    }

    c->ix[X_CHUNK] = i = bnode(chc, "ChunkModeActive", "Appends chunk data (ROI, pixel format, timestamp, frame id) to each frame");
    N(i)->flags |= F_LOCK, N(i)->vis = VIS_Expert;
    static const char *CHN[CH_N] = { "ChunkOffsetX", "ChunkOffsetY", "ChunkWidth", "ChunkHeight", "ChunkPixelFormat",
                                     "ChunkTimestamp", "ChunkFrameID" };
    for (int k = 0; k < CH_N; k++) {
        i = inode(chc, CHN[k], AM_RO, 0, INT64_MAX, 1, 0, "Value from the chunk data of the attached buffer");
        N(i)->sp = SP_CHUNK, N(i)->arg = k, N(i)->flags |= F_VOL, N(i)->vis = VIS_Expert;
        N(i)->rep = k == CH_PF ? "HexNumber" : "PureNumber";
    }

    if (c->gige) {
        static const char *AN[3] = { "ActionDeviceKey", "ActionGroupKey", "ActionGroupMask" };
        static const uint32_t AA[3] = { 0x090C, 0x9800, 0x9804 };
        for (int k = 0; k < 3; k++) {
            c->ix[X_DKEY + k] = i = inode(acc, AN[k], AM_RW, 0, 0xFFFFFFFF, 1, 0, "Key an action command must match");
            N(i)->addr = AA[k], N(i)->len = 4, N(i)->rep = "HexNumber", N(i)->vis = VIS_Guru;
        }
    }
    c->nremote = c->nn;

    /* local device (GenTL device module) tree */
    int lr = cat("Root", -1, "Root of the local device features");
    i = add("DeviceID", NT_IStringReg, AM_RO, lr, "Device id on its interface");
    N(i)->cs = c->devid;
    i = enode(lr, "DeviceType", AM_RO, "Transport technology of the device");
    static const char *DT[5][2] = { { "GigEVision", "GigE Vision" }, { "USB3Vision", "USB3 Vision" },
                                    { "CameraLink", "Camera Link" }, { "CoaXPress", "CoaXPress" }, { "Custom", "Custom" } };
    for (int k = 0; k < 5; k++) ent(i, DT[k][0], DT[k][1], k, !strcmp(DT[k][0], c->devtype));
    if (!c->gige) {
        i = enode(lr, "PixelFormat", AM_RO, "Pixel format of the remote device");
        N(i)->sp = SP_LINK, N(i)->arg = c->ix[X_PF];
        for (int k = 0; k < 4; k++) ent(i, PF_MONO[k].name, NULL, PF_MONO[k].v, 0);
    }
}

static void power_on(cam *c)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    c->t0 = t.tv_sec * 1000000000ull + t.tv_nsec - (c->idx + 1) * 3600000000000ull;  /* up for an hour or more */
    sm_wr(c, 0x0000, 4, 0x00020000);                       /* GigE Vision version 2.0 */
    sm_wr(c, 0x0004, 4, 0x80000001);                       /* big-endian, transmitter, UTF-8 */
    sm_wr(c, 0x0008, 4, c->mac[0] << 8 | c->mac[1]);
    sm_wr(c, 0x000C, 4, (uint32_t)c->mac[2] << 24 | c->mac[3] << 16 | c->mac[4] << 8 | c->mac[5]);
    sm_wr(c, 0x0024, 4, (uint32_t)c->ip[0] << 24 | c->ip[1] << 16 | c->ip[2] << 8 | c->ip[3]);
    wrstr(c, 0x48, 32, c->vendor);
    wrstr(c, 0x68, 32, c->model);
    wrstr(c, 0x88, 32, "1.4.2");
    wrstr(c, 0xD8, 16, c->serial);
    sm_wr(c, 0x93C, 8, TICK_HZ);
    sm_wr(c, 0xD04, 4, 1500);
    pthread_cond_init(&c->cv, NULL);
    build(c);
}

__attribute__((constructor)) static void sm_init(void)
{
    static const struct { int gige, bayer, w, h; const char *model, *serial, *user, *type; uint8_t ip4; } D[NCAM] = {
        { 1, 0, 1280, 1024, "VR-M1280-GE", "M1280-0117", "MonoCam", "GigEVision", 21 },
        { 1, 1, 1024, 768, "VR-C1024-GE", "C1024-0342", "ColorCam", "GigEVision", 22 },
        { 0, 0, 640, 480, "VR-M640-U3", "U640-0051", "GenericCam", "USB3Vision", 0 } };
    for (int k = 0; k < NCAM; k++) {
        cam *c = &sm_cams[k];
        char id[64];
        c->idx = k, c->gige = D[k].gige, c->bayer = D[k].bayer, c->sensw = D[k].w, c->sensh = D[k].h;
        c->vendor = "Elvimex", c->model = D[k].model, c->serial = D[k].serial, c->devtype = D[k].type;
        snprintf(id, sizeof id, "%s_%s", c->model, c->serial);
        c->devid = strdup(id);
        if (c->gige) {
            uint8_t ip[4] = { 192, 168, 10, D[k].ip4 }, mac[6] = { 0x02, 0x56, 0x52, 0x0A, 0x00, D[k].ip4 };
            memcpy(c->ip, ip, 4), memcpy(c->mac, mac, 6);
        }
        power_on(c);
        wrstr(c, 0xE8, 16, D[k].user);
    }
}

/* ------------------------------------------------------------------ node helpers */
int sm_find(cam *c, const char *name, int local)
{
    if (!name) return -1;
    for (int i = 0; i < c->nn; i++)
        if (!(c->n[i].flags & F_LOCAL) == !local && !strcmp(c->n[i].name, name)) return i;
    return -1;
}

/* position of the current entry of node i's selector: the value slot of i */
int sm_selpos(cam *c, int i)
{
    int s = c->n[i].sel, p = 0;
    if (s < 0) return 0;
    for (int k = 0; k < c->nn; k++)
        if (c->n[k].parent == s && c->n[k].type == NT_IEnumEntry) {
            if (c->n[k].min == c->n[s].iv[0]) return p & 3;
            p++;
        }
    return 0;
}

int sm_bpp(uint64_t pf) { return (int)((((pf >> 16) & 0xFF) + 7) / 8); }

static int64_t rawi(cam *c, sess *s, int i)
{
    node *n = &c->n[i];
    switch (n->sp) {
    case SP_PAYLOAD: return sm_payload(c);
    case SP_CHUNK: return s ? s->chv[n->arg] : 0;
    case SP_EV: return n->arg % 3 ? c->evv[n->arg / 3][n->arg % 3 - 1] : EVID_BASE + n->arg / 3;
    case SP_LINK: return rawi(c, s, n->arg);
    }
    if (n->addr && n->type != NT_IStringReg && n->type != NT_IRegister) return (int64_t)sm_rd(c, n->addr, n->len);
    return n->iv[sm_selpos(c, i)];
}

int64_t sm_val(cam *c, int x) { return c->ix[x] > 0 ? rawi(c, NULL, c->ix[x]) : 0; }
double sm_valf(cam *c, int x) { return c->ix[x] > 0 ? c->n[c->ix[x]].dv[sm_selpos(c, c->ix[x])] : 0; }

int64_t sm_payload(cam *c)
{
    int64_t p = sm_val(c, X_W) * sm_val(c, X_H) * sm_bpp(sm_val(c, X_PF));
    return p + (sm_val(c, X_CHUNK) ? CH_EXTRA : 0);
}

uint64_t sm_ticks(cam *c)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (t.tv_sec * 1000000000ull + t.tv_nsec - c->t0) / (1000000000ull / TICK_HZ);
}

void sm_limits(cam *c, int i, int64_t *mn, int64_t *mx)
{
    node *n = &c->n[i];
    *mn = n->min, *mx = n->max;
    switch (n->sp) {
    case SP_W: *mx = c->sensw - sm_val(c, X_OX); break;
    case SP_H: *mx = c->sensh - sm_val(c, X_OY); break;
    case SP_OX: *mx = c->sensw - sm_val(c, X_W); break;
    case SP_OY: *mx = c->sensh - sm_val(c, X_H); break;
    }
}

static int combine(int a, int b)
{
    if (a <= AM_NA || a == AM_Undefined) return a;
    if (b <= AM_NA) return b;
    if (a == AM_RW) return b == AM_Undefined ? a : b;
    if (b == AM_RW || b == a || b == AM_Undefined) return a;
    return AM_NA;                                        /* RO and WO */
}

int sm_am(sess *s, int i)
{
    cam *c = s->c;
    node *n = &c->n[i];
    int am = n->am;
    if (n->sp == SP_CHUNK && !s->chunk) am = AM_NA;
    if ((n->flags & F_LOCK) && c->acq && am == AM_RW) am = AM_RO;
    if (s->access == DAF_ReadOnly) am = am == AM_RW ? AM_RO : am == AM_WO ? AM_NA : am;
    if (s->imp_am[i]) am = combine(am, s->imp_am[i] - 1);
    return am;
}

static const char *amname(int am)
{
    static const char *A[] = { "NI", "NA", "WO", "RO", "RW", "Undefined" };
    return am >= 0 && am <= 5 ? A[am] : "?";
}

static J_STATUS readable(sess *s, int i)
{
    int am = sm_am(s, i);
    if (am == AM_RO || am == AM_RW) return 0;
    return sm_gerr(&s->c->n[i], "Node is not readable (access mode %s)", amname(am));
}

static J_STATUS writable(sess *s, int i)
{
    node *n = &s->c->n[i];
    int am = sm_am(s, i);
    if (am == AM_WO || am == AM_RW) return 0;
    if ((n->flags & F_LOCK) && s->c->acq && n->am == AM_RW)
        return sm_gerr(n, "Node is locked while the acquisition is running");
    if (s->access == DAF_ReadOnly && n->am != AM_RO)
        return sm_gerr(n, "Node is not writable: the camera is open read-only");
    return sm_gerr(n, "Node is not writable (access mode %s)", amname(am));
}

int sm_entry(cam *c, int e, int64_t v, const char *name)   /* entry node of enum e by value or name */
{
    size_t pre = 11 + strlen(c->n[e].name);
    for (int k = 0; k < c->nn; k++)
        if (c->n[k].parent == e && c->n[k].type == NT_IEnumEntry &&
            (name ? strlen(c->n[k].name) > pre && !strcmp(c->n[k].name + pre, name) : c->n[k].min == v))
            return k;
    return -1;
}

/* ------------------------------------------------------------------ node callbacks */
void sm_cb_note(cblist *l, cam *c, int i)
{
    for (obj *o = sm_objs; o; o = o->next) {
        sess *s = (sess *)o;
        if (o->kind == K_CAM && s->c == c && s->cb[i] && l->n < 48) {
            l->e[l->n].fn = s->cb[i];
            l->e[l->n++].h = MKH(K_NODE, (uint64_t)o->id << 16 | i);
        }
    }
}

void sm_cb_run(cblist *l)
{
    for (int k = 0; k < l->n; k++) l->e[k].fn(l->e[k].h);
    l->n = 0;
}

/* ------------------------------------------------------------------ value access */
J_STATUS sm_geti(sess *s, int i, int64_t *v)
{
    node *n = &s->c->n[i];
    J_STATUS r = readable(s, i);
    if (r) return r;
    if (n->type != NT_IInteger && n->type != NT_IEnumeration && n->type != NT_IBoolean)
        return sm_gerr(n, "Node is not an integer, enumeration or boolean");
    *v = rawi(s->c, s, i);
    return 0;
}

J_STATUS sm_seti(sess *s, int i, int64_t v, cblist *l)
{
    cam *c = s->c;
    node *n = &c->n[i];
    int64_t mn, mx;
    J_STATUS r = writable(s, i);
    if (r) return r;
    if (n->type == NT_IInteger) {
        sm_limits(c, i, &mn, &mx);
        if (v < mn || v > mx) return sm_gerr(n, "Value %lld is out of range [%lld, %lld]", (long long)v, (long long)mn, (long long)mx);
        if (n->inc > 1 && (v - mn) % n->inc) return sm_gerr(n, "Value %lld is not a multiple of the increment %lld", (long long)v, (long long)n->inc);
    } else if (n->type == NT_IEnumeration) {
        if (sm_entry(c, i, v, NULL) < 0) return sm_gerr(n, "Value %lld is not an entry of the enumeration", (long long)v);
    } else if (n->type == NT_IBoolean) {
        if (v != 0 && v != 1) return sm_gerr(n, "Value %lld is not a boolean (0 or 1)", (long long)v);
    } else
        return sm_gerr(n, "Node is not an integer, enumeration or boolean");
    if (n->addr) sm_wr(c, n->addr, n->len, v);
    else n->iv[sm_selpos(c, i)] = v;
    if (l) sm_cb_note(l, c, i);
    return 0;
}

J_STATUS sm_getf(sess *s, int i, double *v)
{
    node *n = &s->c->n[i];
    J_STATUS r = readable(s, i);
    if (r) return r;
    if (n->type == NT_IFloat) *v = n->dv[sm_selpos(s->c, i)];
    else if (n->type == NT_IInteger) *v = (double)rawi(s->c, s, i);
    else return sm_gerr(n, "Node is not a float");
    return 0;
}

J_STATUS sm_setf(sess *s, int i, double v, cblist *l)
{
    node *n = &s->c->n[i];
    J_STATUS r = writable(s, i);
    if (r) return r;
    if (n->type != NT_IFloat) return sm_gerr(n, "Node is not a float");
    if (!(v >= n->fmin && v <= n->fmax)) return sm_gerr(n, "Value %g is out of range [%g, %g]", v, n->fmin, n->fmax);
    if (n->finc > 0) {
        double q = (v - n->fmin) / n->finc;
        if (fabs(q - round(q)) > 1e-6) return sm_gerr(n, "Value %g is not a multiple of the increment %g", v, n->finc);
    }
    n->dv[sm_selpos(s->c, i)] = v;
    if (l) sm_cb_note(l, s->c, i);
    return 0;
}

J_STATUS sm_gets(sess *s, int i, char *b, size_t sz)
{
    cam *c = s->c;
    node *n = &c->n[i];
    J_STATUS r = readable(s, i);
    if (r) return r;
    switch (n->type) {
    case NT_IStringReg:
        if (n->cs) snprintf(b, sz, "%s", n->cs);
        else snprintf(b, sz, "%.*s", (int)strnlen((char *)c->reg + n->addr, n->len), (char *)c->reg + n->addr);
        return 0;
    case NT_IInteger: snprintf(b, sz, "%lld", (long long)rawi(c, s, i)); return 0;
    case NT_IBoolean: snprintf(b, sz, "%d", rawi(c, s, i) ? 1 : 0); return 0;
    case NT_IFloat: snprintf(b, sz, "%.15g", n->dv[sm_selpos(c, i)]); return 0;
    case NT_IEnumeration: {
        int e = sm_entry(c, i, rawi(c, s, i), NULL);
        if (e < 0) snprintf(b, sz, "%lld", (long long)rawi(c, s, i));
        else snprintf(b, sz, "%s", c->n[e].name + 11 + strlen(n->name));
        return 0;
    }
    case NT_IRegister:
        b[0] = 0;
        for (uint32_t k = 0; k < n->len && 2 * k + 2 < sz; k++) sprintf(b + 2 * k, "%02X", c->reg[n->addr + k]);
        return 0;
    }
    return sm_gerr(n, "Node has no string value");
}

J_STATUS sm_sets(sess *s, int i, const char *v, cblist *l)
{
    cam *c = s->c;
    node *n = &c->n[i];
    char *end;
    if (!v) return J_ERR_INVALID_PARAMETER;
    switch (n->type) {
    case NT_IStringReg: {
        J_STATUS r = writable(s, i);
        if (r) return r;
        if (strlen(v) > n->len) return sm_gerr(n, "String is longer than %u characters", n->len);
        wrstr(c, n->addr, n->len, v);
        if (l) sm_cb_note(l, c, i);
        return 0;
    }
    case NT_IInteger: {
        long long x = strtoll(v, &end, 0);
        if (!*v || *end) return sm_gerr(n, "'%s' is not an integer", v);
        return sm_seti(s, i, x, l);
    }
    case NT_IFloat: {
        double x = strtod(v, &end);
        if (!*v || *end) return sm_gerr(n, "'%s' is not a number", v);
        return sm_setf(s, i, x, l);
    }
    case NT_IBoolean:
        if (!strcmp(v, "1") || !strcasecmp(v, "true")) return sm_seti(s, i, 1, l);
        if (!strcmp(v, "0") || !strcasecmp(v, "false")) return sm_seti(s, i, 0, l);
        return sm_gerr(n, "'%s' is not a boolean (1 or 0)", v);
    case NT_IEnumeration: {
        int e = sm_entry(c, i, 0, v);
        if (e < 0) {
            J_STATUS r = writable(s, i);
            return r ? r : sm_gerr(n, "'%s' is not an entry of the enumeration", v);
        }
        return sm_seti(s, i, c->n[e].min, l);
    }
    case NT_ICommand: return sm_exec(s, i, l);
    }
    return sm_gerr(n, "Node has no string value");
}

/* ------------------------------------------------------------------ commands, acquisition, events */
void sm_acq_stop(cam *c, cblist *l)
{
    if (!c->acq) return;
    c->acq = 0;
    sm_event(c, EV_ACQEND, sm_ticks(c), c->block, l);
    pthread_cond_broadcast(&c->cv);
}

J_STATUS sm_exec(sess *s, int i, cblist *l)
{
    cam *c = s->c;
    node *n = &c->n[i];
    J_STATUS r = writable(s, i);
    if (r) return r;
    if (n->type != NT_ICommand) return sm_gerr(n, "Node is not a command");
    switch (n->sp) {
    case SP_START:
        if (c->acq) break;
        c->acq = 1;
        c->left = sm_val(c, X_MODE) == 0 ? 1 : sm_val(c, X_MODE) == 1 ? (uint64_t)sm_val(c, X_COUNT) : 0;
        sm_event(c, EV_ACQSTART, sm_ticks(c), c->block + 1, l);
        sm_prod_kick(c);
        break;
    case SP_STOP: sm_acq_stop(c, l); break;
    case SP_RESET:
        sm_acq_stop(c, l);
        sm_conn_event(c, CONN_Disconnected);
        sm_conn_event(c, CONN_Connected);
        break;
    }
    if (l) sm_cb_note(l, c, i);
    return 0;
}

void sm_event(cam *c, int which, uint64_t ts, uint64_t fid, cblist *l)
{
    if (c->ix[X_EVNOT] <= 0 || c->n[c->ix[X_EVNOT]].iv[which] != 1) return;   /* EventNotification Off */
    c->evv[which][0] = ts, c->evv[which][1] = fid;
    evq q = { 0, EVID_BASE + which, 0, (uint16_t)fid, 8, ts, { 0 } };
    for (int k = 0; k < 8; k++) q.data[k] = fid >> (56 - 8 * k);
    for (obj *o = sm_objs; o; o = o->next) {
        ev *e = (ev *)o;
        if (o->kind == K_EV && e->type == EVT_GEV_EVENT_CMD && e->s && e->s->c == c) sm_ev_push(e, &q);
    }
    for (int k = 0; k < c->nn && l; k++)
        if (c->n[k].sp == SP_EV && c->n[k].arg / 3 == which) sm_cb_note(l, c, k);
}

void sm_conn_event(cam *c, int status)
{
    evq q = { .conn = status };
    for (obj *o = sm_objs; o; o = o->next) {
        ev *e = (ev *)o;
        if (o->kind == K_EV && e->type == EVT_CONNECTION && e->s && e->s->c == c) sm_ev_push(e, &q);
    }
}

void sm_sess_close(sess *s, cblist *l)
{
    cam *c = s->c;
    for (obj *o = sm_objs; o;) {
        if (o->kind == K_DS && ((ds *)o)->s == s) {
            sm_ds_close((ds *)o);                          /* may release the lock: rescan */
            o = sm_objs;
            continue;
        }
        if (o->kind == K_EV && ((ev *)o)->s == s) ((ev *)o)->s = NULL;
        o = o->next;
    }
    if (s->access == DAF_Control || s->access == DAF_Exclusive) {
        c->ctrl = 0;
        sm_acq_stop(c, l);                                 /* control released: the camera stops */
    }
    if (s->access == DAF_Exclusive) c->excl = 0;
    c->nsess--;
    free(s->cb), free(s->imp_am), free(s->imp_vis);
    sm_free(s);
}
