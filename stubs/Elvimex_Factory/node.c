/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: the J_Node_*
   functions on the simulated feature trees. A node handle names a node in the node map
   of one open camera session, so access (read-only sessions), imposed access/visibility and callbacks
   are per session, while values live in the device. Callbacks run after the model lock is released. */
#include "sim.h"
#include <ctype.h>
#include <stdio.h>

static node *nd(void *h, sess **ps, int *pi)
{
    if (HK(h) != K_NODE) return NULL;
    sess *s = sm_get(MKH(K_CAM, HV(h) >> 16), K_CAM);
    int i = HV(h) & 0xFFFF;
    if (!s || i >= s->c->nn) return NULL;
    *ps = s, *pi = i;
    return &s->c->n[i];
}

#define BEGIN(h)                         \
    sess *s;                             \
    int i;                               \
    cblist l = { 0 };                    \
    LOCK();                              \
    node *n = nd(h, &s, &i);             \
    if (!n) {                            \
        UNLOCK();                        \
        return J_ERR_INVALID_HANDLE;     \
    }                                    \
    cam *c = s->c;                       \
    (void)c, (void)n;
#define END(r)          \
    UNLOCK();           \
    sm_cb_run(&l);      \
    return r;

static void *nh(sess *s, int i) { return i < 0 ? NULL : MKH(K_NODE, (uint64_t)s->o.id << 16 | i); }

static int nth(cam *c, int parent, int type, int sel, int k)    /* k-th child / entry / selected node, or count */
{
    int cnt = 0;
    for (int j = 0; j < c->nn; j++) {
        node *m = &c->n[j];
        int hit = sel >= 0 ? m->sel == sel : m->parent == parent && (type ? m->type == type : m->type != NT_IEnumEntry);
        if (hit && cnt++ == k) return j;
    }
    return k < 0 ? cnt : -1;
}

static int vis(sess *s, int i)
{
    int v = s->c->n[i].vis, m = s->imp_vis[i] - 1;
    return m > v ? m : v;
}

/* ------------------------------------------------------------------ scalar properties */
#define GETTER(fn, T, expr)                                      \
    API J_STATUS fn(void *h, T *out)                             \
    {                                                            \
        if (!out) return J_ERR_INVALID_PARAMETER;                \
        BEGIN(h);                                                \
        *out = (expr);                                           \
        END(J_ST_SUCCESS);                                       \
    }
GETTER(J_Node_GetAccessMode, EConfAccessMode, sm_am(s, i))
GETTER(J_Node_GetNameSpace, EConfNameSpace, n->ns)
GETTER(J_Node_GetVisibility, EConfVisibility, vis(s, i))
GETTER(J_Node_GetIsCachable, uint32_t, !(n->flags & F_VOL) && n->type != NT_ICommand)
GETTER(J_Node_GetCachingMode, EConfCachingMode, (n->flags & F_VOL) || n->type == NT_ICommand ? CM_NoCache : CM_WriteThrough)
GETTER(J_Node_GetPollingTime, int64_t, -1)
GETTER(J_Node_GetIsStreamable, uint32_t, !!(n->flags & F_STREAM))
GETTER(J_Node_GetType, EConfNodeType, n->type)
GETTER(J_Node_GetIsSelector, uint32_t, nth(c, -1, 0, i, -1) > 0)
GETTER(J_Node_GetNumOfSelectedFeatures, uint32_t, nth(c, -1, 0, i, -1))
GETTER(J_Node_GetNumOfSelectingFeatures, uint32_t, n->sel >= 0)
GETTER(J_Node_GetIsDeprecated, uint32_t, 0)
GETTER(J_Node_GetDisplayNotation, EDisplayNotation, n->type == NT_IFloat ? DN_Fixed : DN_Automatic)
GETTER(J_Node_GetDisplayPrecision, int64_t, n->type == NT_IFloat ? n->prec : 0)
GETTER(J_Node_GetFloatHasInc, uint32_t, n->type == NT_IFloat && n->finc > 0)
GETTER(J_Node_GetNumOfEnumEntries, uint32_t, n->type == NT_IEnumeration ? nth(c, i, NT_IEnumEntry, -1, -1) : 0)

/* aliases: no simulated node has one */
#define NOALIAS(fn) \
    API J_STATUS fn(void *h, void **out) { if (!out) return J_ERR_INVALID_PARAMETER; *out = NULL; BEGIN(h); END(J_ST_SUCCESS); }
NOALIAS(J_Node_GetAlias)
NOALIAS(J_Node_GetFloatAlias)
NOALIAS(J_Node_GetIntAlias)
NOALIAS(J_Node_GetEnumAlias)

API J_STATUS J_Node_Invalidate(void *h) { BEGIN(h); END(J_ST_SUCCESS); }

API J_STATUS J_Node_ImposeAccessMode(void *h, EConfAccessMode am)
{
    if (am < AM_NI || am > AM_Undefined) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    s->imp_am[i] = am == AM_Undefined ? 0 : am + 1;
    END(J_ST_SUCCESS);
}

API J_STATUS J_Node_ImposeVisibility(void *h, EConfVisibility v)
{
    if ((v < VIS_Beginner || v > VIS_Invisible) && v != VIS_Undefined) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    s->imp_vis[i] = v == VIS_Undefined ? 0 : v + 1;
    END(J_ST_SUCCESS);
}

API J_STATUS J_Node_RegisterCallback(void *h, J_NODE_CALLBACK fn)
{
    BEGIN(h);
    s->cb[i] = fn;                                      /* NULL unregisters */
    END(J_ST_SUCCESS);
}

/* ------------------------------------------------------------------ strings */
static void dispname(const char *nm, char *b, size_t sz)   /* "GevSCPSPacketSize" -> "Gev SCPS Packet Size" */
{
    size_t k = 0;
    for (const char *p = nm; *p && k + 2 < sz; p++) {
        if (p > nm && isupper((unsigned char)*p) &&
            (islower((unsigned char)p[-1]) || (isupper((unsigned char)p[-1]) && islower((unsigned char)p[1]))))
            b[k++] = ' ';
        b[k++] = *p;
    }
    b[k] = 0;
}

static J_STATUS str(void *h, char *b, uint32_t *size, int what)
{
    char t[256] = "";
    if (!b || !size) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    const char *nm = n->type == NT_IEnumEntry ? n->name + 11 + strlen(c->n[n->parent].name) : n->name;
    switch (what) {
    case 0: snprintf(t, sizeof t, "%s", n->name); break;
    case 1: case 2: snprintf(t, sizeof t, "%s", n->tip ? n->tip : ""); break;
    case 3: if (n->disp) snprintf(t, sizeof t, "%s", n->disp); else dispname(nm, t, sizeof t); break;
    case 4: if (n->sp == SP_EV) snprintf(t, sizeof t, "%04X", EVID_BASE + n->arg / 3); break;
    case 5: snprintf(t, sizeof t, "%s", n->unit ? n->unit : ""); break;
    case 6: break;                                       /* no documentation URLs */
    case 7: if (n->type == NT_IInteger || n->type == NT_IFloat) snprintf(t, sizeof t, "%s", n->rep); break;
    }
    J_STATUS r = sm_sout(b, size, t);
    END(r);
}

API J_STATUS J_Node_GetName(void *h, char *b, uint32_t *size, uint32_t full) { (void)full; return str(h, b, size, 0); }
API J_STATUS J_Node_GetToolTip(void *h, char *b, uint32_t *size) { return str(h, b, size, 1); }
API J_STATUS J_Node_GetDescription(void *h, char *b, uint32_t *size) { return str(h, b, size, 2); }
API J_STATUS J_Node_GetDisplayName(void *h, char *b, uint32_t *size) { return str(h, b, size, 3); }
API J_STATUS J_Node_GetEventID(void *h, char *b, uint32_t *size) { return str(h, b, size, 4); }
API J_STATUS J_Node_GetUnit(void *h, char *b, uint32_t *size) { return str(h, b, size, 5); }
API J_STATUS J_Node_GetDocuURL(void *h, char *b, uint32_t *size) { return str(h, b, size, 6); }

API J_STATUS J_Node_GetPropertyByName(void *h, const char *prop, char *val, uint32_t *vsize, char *attr, uint32_t *asize)
{
    static const char *P[] = { "Name", "ToolTip", "Description", "DisplayName", "EventID", "Unit", "DocuURL", "Representation" };
    if (!prop) return J_ERR_INVALID_PARAMETER;
    if (attr && asize && *asize) sm_sout(attr, asize, "");
    for (int k = 0; k < 8; k++)
        if (!strcmp(prop, P[k])) return str(h, val, vsize, k);
    return J_ERR_INVALID_PARAMETER;
}

/* ------------------------------------------------------------------ selectors, enumerations */
API J_STATUS J_Node_GetSelectedFeatureByIndex(void *h, uint32_t k, void **out)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    *out = NULL;
    BEGIN(h);
    *out = nh(s, nth(c, -1, 0, i, (int)k));
    END(*out ? J_ST_SUCCESS : J_ERR_INVALID_PARAMETER);
}

API J_STATUS J_Node_GetSelectingFeatureByIndex(void *h, uint32_t k, void **out)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    *out = NULL;
    BEGIN(h);
    *out = k == 0 ? nh(s, n->sel) : NULL;
    END(*out ? J_ST_SUCCESS : J_ERR_INVALID_PARAMETER);
}

API J_STATUS J_Node_GetEnumEntryByIndex(void *h, uint32_t k, void **out)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    *out = NULL;
    BEGIN(h);
    *out = n->type == NT_IEnumeration ? nh(s, nth(c, i, NT_IEnumEntry, -1, (int)k)) : NULL;
    END(*out ? J_ST_SUCCESS : J_ERR_INVALID_PARAMETER);
}

API J_STATUS J_Node_GetEnumEntryValue(void *h, int64_t *v)
{
    if (!v) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = n->type == NT_IEnumEntry ? (*v = n->min, J_ST_SUCCESS) : sm_gerr(n, "Node is not an enumeration entry");
    END(r);
}

/* ------------------------------------------------------------------ limits */
static J_STATUS avail(sess *s, int i)
{
    int am = sm_am(s, i);
    return am == AM_NI || am == AM_NA ? sm_gerr(&s->c->n[i], "Node is not available") : 0;
}

static J_STATUS ilim(void *h, int64_t *out, int what)
{
    int64_t mn, mx;
    if (!out) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = avail(s, i);
    if (!r && n->type != NT_IInteger) r = sm_gerr(n, "Node is not an integer");
    if (!r) sm_limits(c, i, &mn, &mx), *out = what == 0 ? mn : what == 1 ? mx : n->inc;
    END(r);
}

API J_STATUS J_Node_GetMinInt64(void *h, int64_t *v) { return ilim(h, v, 0); }
API J_STATUS J_Node_GetMaxInt64(void *h, int64_t *v) { return ilim(h, v, 1); }
API J_STATUS J_Node_GetInc(void *h, int64_t *v) { return ilim(h, v, 2); }

static J_STATUS flim(void *h, double *out, int what)
{
    int64_t mn, mx;
    if (!out) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = avail(s, i);
    if (!r && n->type == NT_IFloat) {
        if (what == 2 && !(n->finc > 0)) r = sm_gerr(n, "Node has no increment");
        else *out = what == 0 ? n->fmin : what == 1 ? n->fmax : n->finc;
    } else if (!r && n->type == NT_IInteger && what < 2)
        sm_limits(c, i, &mn, &mx), *out = (double)(what ? mx : mn);
    else if (!r)
        r = sm_gerr(n, "Node is not a float");
    END(r);
}

API J_STATUS J_Node_GetMinDouble(void *h, double *v) { return flim(h, v, 0); }
API J_STATUS J_Node_GetMaxDouble(void *h, double *v) { return flim(h, v, 1); }
API J_STATUS J_Node_GetFloatInc(void *h, double *v) { return flim(h, v, 2); }

/* ------------------------------------------------------------------ values */
API J_STATUS J_Node_GetValueInt64(void *h, int32_t verify, int64_t *v)
{
    (void)verify;
    if (!v) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = sm_geti(s, i, v);
    END(r);
}

API J_STATUS J_Node_SetValueInt64(void *h, int32_t verify, int64_t v)
{
    (void)verify;
    BEGIN(h);
    J_STATUS r = sm_seti(s, i, v, &l);
    END(r);
}

API J_STATUS J_Node_GetValueDouble(void *h, int32_t verify, double *v)
{
    (void)verify;
    if (!v) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = sm_getf(s, i, v);
    END(r);
}

API J_STATUS J_Node_SetValueDouble(void *h, int32_t verify, double v)
{
    (void)verify;
    BEGIN(h);
    J_STATUS r = sm_setf(s, i, v, &l);
    END(r);
}

API J_STATUS J_Node_GetValueString(void *h, int32_t verify, char *b, uint32_t *size)
{
    char t[1024];
    (void)verify;
    if (!b || !size) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = sm_gets(s, i, t, sizeof t);
    if (!r) r = sm_sout(b, size, t);
    END(r);
}

API J_STATUS J_Node_SetValueString(void *h, int32_t verify, const char *v)
{
    (void)verify;
    BEGIN(h);
    J_STATUS r = sm_sets(s, i, v, &l);
    END(r);
}

API J_STATUS J_Node_ExecuteCommand(void *h)
{
    BEGIN(h);
    J_STATUS r = sm_exec(s, i, &l);
    END(r);
}

/* ------------------------------------------------------------------ registers */
static J_STATUS reg(void *h, void *p, uint64_t len, int write)
{
    if (!p && len) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    int am = sm_am(s, i);
    J_STATUS r = 0;
    if (n->type != NT_IRegister && n->type != NT_IFloatReg) r = sm_gerr(n, "Node is not a register");
    else if (len > n->len) r = sm_gerr(n, "Length %llu is larger than the register (%u bytes)", (unsigned long long)len, n->len);
    else if (write ? am != AM_RW && am != AM_WO : am != AM_RW && am != AM_RO)
        r = sm_gerr(n, "Node is not %s", write ? "writable" : "readable");
    else if (write) memcpy(c->reg + n->addr, p, len), sm_cb_note(&l, c, i);
    else memcpy(p, c->reg + n->addr, len);
    END(r);
}

API J_STATUS J_Node_SetValueRegister(void *h, void *p, uint64_t len) { return reg(h, p, len, 1); }
API J_STATUS J_Node_GetValueRegister(void *h, void *p, uint64_t len) { return reg(h, p, len, 0); }

static J_STATUS regprop(void *h, uint64_t *out, int addr)
{
    if (!out) return J_ERR_INVALID_PARAMETER;
    BEGIN(h);
    J_STATUS r = n->addr ? (*out = addr ? n->addr : n->len, J_ST_SUCCESS) : sm_gerr(n, "Node has no register");
    END(r);
}

API J_STATUS J_Node_GetRegisterLength(void *h, uint64_t *len) { return regprop(h, len, 0); }
API J_STATUS J_Node_GetRegisterAddress(void *h, uint64_t *addr) { return regprop(h, addr, 1); }
