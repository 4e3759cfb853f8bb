/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll): the image library. Pixel-format mapping,
   conversion (Bayer to BGR with R/G/B gains), alpha extraction, LUT, rotate, flip, average, saving
   (TIFF, BMP, JPEG through libjpeg, an "Elvimex" raw file with a header, raw bytes) and processing
   (red/green compensation, lens undistortion).

   Pixel formats are the GVSP/PFNC codes of EPixelFormatType; bit 31 (the ELVIMEX_PIX_* / PF_* forms) is
   ignored when reading a format. Conversion outputs: mono stays mono at its bit depth (packed forms are
   unpacked to 16-bit words), Bayer and colour become BGR8 (8-bit) or BGR10/BGR12 (16-bit words) or
   BGR16 (GVSP_PIX_BGR16_PACKED_INTERNAL, 14/16-bit). LUT tables are arrays of uint32_t. */
#include "elvimex.h"
#include <stdio.h>
#include <jpeglib.h>
#include <math.h>
#include <pthread.h>
#include <setjmp.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* ---------------- buffers this library allocated (J_Image_Free frees only these) ---------------- */
static pthread_mutex_t reg_mx = PTHREAD_MUTEX_INITIALIZER;
static void **reg;
static size_t nreg, capreg;

static void *reg_alloc(size_t n)
{
    void *p = calloc(1, n ? n : 1);
    if (!p) return NULL;
    pthread_mutex_lock(&reg_mx);
    if (nreg == capreg) {
        void **r = realloc(reg, (capreg ? capreg * 2 : 16) * sizeof *r);
        if (!r) { pthread_mutex_unlock(&reg_mx); free(p); return NULL; }
        reg = r; capreg = capreg ? capreg * 2 : 16;
    }
    reg[nreg++] = p;
    pthread_mutex_unlock(&reg_mx);
    return p;
}

/* Is p ours? With drop, forget and free it. */
static int reg_has(void *p, int drop)
{
    int found = 0;
    pthread_mutex_lock(&reg_mx);
    for (size_t i = 0; p && i < nreg; i++)
        if (reg[i] == p) { found = 1; if (drop) reg[i] = reg[--nreg]; break; }
    pthread_mutex_unlock(&reg_mx);
    if (found && drop) free(p);
    return found;
}

/* ---------------- pixel formats ---------------- */
enum { K_MONO, K_BAYER, K_COLOR };
enum { P_NONE, P_GVSP, P_LSB };   /* byte-aligned samples; GVSP 2 pixels in 3 bytes; PFNC LSB-first bit stream */
typedef struct { uint32_t code; char name[20]; uint8_t kind, bits, pack, ch, bgr, cfa; } PF;

static const struct { uint32_t code; const char *name; uint8_t bits, pack; } monos[] = {
    {0x01080001, "Mono8", 8, P_NONE},  {0x01080002, "Mono8s", 8, P_NONE},  {0x01100003, "Mono10", 10, P_NONE},
    {0x010C0004, "Mono10Packed", 10, P_GVSP}, {0x010A0046, "Mono10p", 10, P_LSB}, {0x01100005, "Mono12", 12, P_NONE},
    {0x010C0006, "Mono12Packed", 12, P_GVSP}, {0x010C0047, "Mono12p", 12, P_LSB}, {0x01100025, "Mono14", 14, P_NONE},
    {0x01100007, "Mono16", 16, P_NONE}};
static const char *const cfa_name[4] = {"GR", "RG", "GB", "BG"};
static const uint8_t cfa_tab[4][4] = {{1, 0, 2, 1}, {0, 1, 1, 2}, {1, 2, 0, 1}, {2, 1, 1, 0}}; /* [y&1][x&1]: 0 R, 1 G, 2 B */
static const struct { const char *sfx; uint8_t field, bits, pack, id[4]; } bayers[] = {   /* ids in GR, RG, GB, BG order */
    {"8", 8, 8, P_NONE, {0x08, 0x09, 0x0A, 0x0B}},      {"10", 16, 10, P_NONE, {0x0C, 0x0D, 0x0E, 0x0F}},
    {"12", 16, 12, P_NONE, {0x10, 0x11, 0x12, 0x13}},   {"16", 16, 16, P_NONE, {0x2E, 0x2F, 0x30, 0x31}},
    {"10Packed", 12, 10, P_GVSP, {0x26, 0x27, 0x28, 0x29}}, {"12Packed", 12, 12, P_GVSP, {0x2A, 0x2B, 0x2C, 0x2D}},
    {"10p", 10, 10, P_LSB, {0x56, 0x58, 0x54, 0x52}},   {"12p", 12, 12, P_LSB, {0x57, 0x59, 0x55, 0x53}}};
static const struct { uint32_t code; const char *name; uint8_t bits, ch, bgr; } colors[] = {
    {0x02180014, "RGB8", 8, 3, 0},   {0x02180015, "BGR8", 8, 3, 1},   {0x02300018, "RGB10", 10, 3, 0},
    {0x02300019, "BGR10", 10, 3, 1}, {0x0230001A, "RGB12", 12, 3, 0}, {0x0230001B, "BGR12", 12, 3, 1},
    {0x02300033, "RGB16", 16, 3, 0}, {0x02300000, "BGR16", 16, 3, 1}, {0x02200016, "RGBa8", 8, 4, 0},
    {0x02200017, "BGRa8", 8, 4, 1},  {0x0240005F, "RGBa10", 10, 4, 0}, {0x02400061, "RGBa12", 12, 4, 0},
    {0x02400063, "RGBa14", 14, 4, 0}, {0x02400064, "RGBa16", 16, 4, 0}, {0x0240004C, "BGRa10", 10, 4, 1},
    {0x0240004E, "BGRa12", 12, 4, 1}, {0x02400050, "BGRa14", 14, 4, 1}, {0x02400051, "BGRa16", 16, 4, 1}};
#define NMONO (int)(sizeof monos / sizeof *monos)
#define NBAY (int)(sizeof bayers / sizeof *bayers * 4)
#define NCOL (int)(sizeof colors / sizeof *colors)

/* The i-th known format; 0 past the end. */
static int pf_entry(int i, PF *p)
{
    memset(p, 0, sizeof *p);
    p->ch = 1;
    if (i < NMONO) {
        p->code = monos[i].code; snprintf(p->name, sizeof p->name, "%s", monos[i].name);
        p->kind = K_MONO; p->bits = monos[i].bits; p->pack = monos[i].pack;
        return 1;
    }
    if ((i -= NMONO) < NBAY) {
        int g = i / 4, c = i % 4;
        p->code = 0x01000000u | (uint32_t)bayers[g].field << 16 | bayers[g].id[c];
        snprintf(p->name, sizeof p->name, "Bayer%s%s", cfa_name[c], bayers[g].sfx);
        p->kind = K_BAYER; p->bits = bayers[g].bits; p->pack = bayers[g].pack; p->cfa = c;
        return 1;
    }
    if ((i -= NBAY) < NCOL) {
        p->code = colors[i].code; snprintf(p->name, sizeof p->name, "%s", colors[i].name);
        p->kind = K_COLOR; p->bits = colors[i].bits; p->ch = colors[i].ch; p->bgr = colors[i].bgr;
        return 1;
    }
    return 0;
}

/* Describe a format code (public or with bit 31). Unknown mono-class codes are read from their
   bits-per-pixel field: 8 and 16 as byte-aligned, 10 and 12 as PFNC packed. 0 on success. */
static int pf_get(uint64_t code, PF *p)
{
    uint32_t c = (uint32_t)code & 0x7FFFFFFFu;
    if (code >> 32) return -1;
    for (int i = 0; pf_entry(i, p); i++)
        if (p->code == c) return 0;
    int f = c >> 16 & 0xFF;
    if (c >> 24 != 1 || (f != 8 && f != 10 && f != 12 && f != 16)) return -1;
    memset(p, 0, sizeof *p);
    p->code = c; p->kind = K_MONO; p->ch = 1; p->bits = f; p->pack = (f == 10 || f == 12) ? P_LSB : P_NONE;
    return 0;
}

static int pf_byname(const char *name, PF *p)
{
    if (!name || !*name) return -1;
    if (!strcasecmp(name, "Mono8Signed")) name = "Mono8s";
    size_t n = strlen(name);
    for (int i = 0; pf_entry(i, p); i++) {
        if (!strcasecmp(p->name, name)) return 0;
        size_t k = strlen(p->name);   /* colour names also with "Packed" (RGB8Packed, BGRA8Packed ...) */
        if (p->kind == K_COLOR && n == k + 6 && !strncasecmp(p->name, name, k) && !strcasecmp(name + k, "Packed"))
            return 0;
    }
    return -1;
}

static size_t pf_bytes(const PF *p, uint32_t w, uint32_t h)
{
    size_t n = (size_t)w * h * p->ch;
    return p->pack == P_NONE ? n * (p->bits > 8 ? 2 : 1) : p->pack == P_GVSP ? (n * 3 + 1) / 2 : (n * p->bits + 7) / 8;
}

/* What J_Image_Malloc / FromRawToImageEx produce for an input format. */
static void pf_out(const PF *in, PF *o)
{
    uint32_t c;
    if (in->kind == K_MONO) c = in->pack == P_NONE ? in->code : in->bits == 10 ? 0x01100003 : 0x01100005;
    else c = in->bits <= 8 ? 0x02180015 : in->bits == 10 ? 0x02300019 : in->bits == 12 ? 0x0230001B : 0x02300000;
    pf_get(c, o);
}

/* ---------------- images as arrays of 16-bit samples ---------------- */
typedef struct { PF p; uint32_t w, h; size_t size, stride; uint8_t *buf; uint16_t *s; } Img;

static size_t img_stride(const PF *p, uint32_t w, uint32_t h, uint32_t pad, size_t size)
{
    size_t row = (size_t)w * p->ch * (p->bits > 8 ? 2 : 1);
    return pad && (row + pad) * h <= size ? row + pad : row;
}

/* Move samples between m->s and the buffer (put = 1 writes the buffer). Never touches bytes past
   m->size; samples that would lie there read as 0. */
static void img_xfer(Img *m, int put)
{
    const PF *p = &m->p;
    uint8_t *b = m->buf;
    uint32_t max = (1u << p->bits) - 1, row = m->w * p->ch;
    int bps = p->bits > 8 ? 2 : 1, sh = p->bits - 8;
    for (size_t y = 0, i = 0; y < m->h; y++)
        for (uint32_t x = 0; x < row; x++, i++) {
            uint32_t v = put ? m->s[i] : 0;
            if (p->pack == P_NONE) {
                size_t o = y * m->stride + (size_t)x * bps;
                if (o + bps > m->size) goto zero;
                if (put) { b[o] = v; if (bps == 2) b[o + 1] = v >> 8; }
                else v = bps == 2 ? (uint32_t)(b[o] | b[o + 1] << 8) : b[o];
            } else if (p->pack == P_GVSP) {   /* b0 = p0 high bits, b1 = p0 low | p1 low << 4, b2 = p1 high bits */
                size_t o = i / 2 * 3;
                int odd = i & 1;
                uint32_t mk = (1u << sh) - 1;
                if (o + 1 + odd >= m->size) goto zero;
                if (put) { b[o + 2 * odd] = v >> sh; b[o + 1] = (b[o + 1] & ~(mk << 4 * odd)) | (v & mk) << 4 * odd; }
                else v = (uint32_t)b[o + 2 * odd] << sh | (b[o + 1] >> 4 * odd & mk);
            } else {
                size_t bit = i * p->bits, o = bit >> 3;
                int s = bit & 7;
                if (o + 1 >= m->size) goto zero;
                uint32_t w16 = b[o] | b[o + 1] << 8;
                if (put) { w16 = (w16 & ~(max << s)) | v << s; b[o] = w16; b[o + 1] = w16 >> 8; }
                else v = w16 >> s & max;
            }
            if (!put) m->s[i] = v > max ? max : v;
            continue;
        zero:
            if (!put) m->s[i] = 0;
        }
}

static J_STATUS img_load(const ImageInfo *ii, Img *m)
{
    memset(m, 0, sizeof *m);
    if (!ii || !ii->ImageBuffer || !ii->SizeX || !ii->SizeY || !ii->ImageSize || pf_get(ii->PixelFormat, &m->p))
        return J_ERR_INVALID_PARAMETER;
    m->w = ii->SizeX; m->h = ii->SizeY; m->buf = ii->ImageBuffer; m->size = ii->ImageSize;
    size_t n = (size_t)m->w * m->h * m->p.ch;
    if (n > (1u << 30)) return J_ERR_INVALID_PARAMETER;
    m->stride = img_stride(&m->p, m->w, m->h, ii->PaddingX, m->size);
    if (!(m->s = malloc(n * 2))) return J_ERR_ERROR;
    img_xfer(m, 0);
    return J_ST_SUCCESS;
}

static uint32_t pf_max(const PF *p) { return (1u << p->bits) - 1; }
static int col_at(const PF *p, uint32_t x, uint32_t y) { return cfa_tab[p->cfa][(y & 1) * 2 + (x & 1)]; }
static int chan_of(const PF *p, int c) { return p->bgr ? 2 - c : c; }   /* stored index of R (0), G (1), B (2) */

/* Colour (0 R, 1 G, 2 B, 3 alpha, -1 grey) of sample i. */
static int sample_col(const Img *m, size_t i)
{
    if (m->p.kind == K_MONO) return -1;
    if (m->p.kind == K_BAYER) return col_at(&m->p, i % m->w, i / m->w);
    int c = i % m->p.ch;
    return c == 3 ? 3 : chan_of(&m->p, c);
}

/* Red/green/blue of pixel (x, y) for Bayer by bilinear interpolation of the mosaic, else directly. */
static void pixel_rgb(const Img *m, uint32_t x, uint32_t y, uint32_t rgb[3])
{
    const uint16_t *s = m->s;
    if (m->p.kind == K_MONO) { rgb[0] = rgb[1] = rgb[2] = s[(size_t)y * m->w + x]; return; }
    if (m->p.kind == K_COLOR) {
        for (int c = 0; c < 3; c++) rgb[c] = s[((size_t)y * m->w + x) * m->p.ch + chan_of(&m->p, c)];
        return;
    }
    uint32_t sum[3] = {0}, cnt[3] = {0}, own = col_at(&m->p, x, y);
    for (int dy = -1; dy <= 1; dy++)
        for (int dx = -1; dx <= 1; dx++) {
            int64_t xx = (int64_t)x + dx, yy = (int64_t)y + dy;
            if (xx < 0 || yy < 0 || xx >= m->w || yy >= m->h) continue;
            int c = col_at(&m->p, xx, yy);
            sum[c] += s[yy * m->w + xx]; cnt[c]++;
        }
    for (int c = 0; c < 3; c++)
        rgb[c] = c == (int)own ? s[(size_t)y * m->w + x] : cnt[c] ? (sum[c] + cnt[c] / 2) / cnt[c] : s[(size_t)y * m->w + x];
}

/* ---------------- format mapping ---------------- */
J_STATUS J_Image_Get_PixelFormat(void *hCam, uint64_t nRemoteFormat, uint64_t *pElvimexPixelFormat)
{
    PF p;
    (void)hCam;
    if (!pElvimexPixelFormat || pf_get(nRemoteFormat, &p)) return J_ERR_INVALID_PARAMETER;
    *pElvimexPixelFormat = nRemoteFormat;
    return J_ST_SUCCESS;
}

J_STATUS J_Image_Get_PixelFormatFromName(void *hCam, const char *pInputPixelFormat, uint64_t *pElvimexPixelFormat)
{
    PF p;
    (void)hCam;
    if (!pElvimexPixelFormat || pf_byname(pInputPixelFormat, &p)) return J_ERR_INVALID_PARAMETER;
    *pElvimexPixelFormat = p.code;
    return J_ST_SUCCESS;
}

J_STATUS J_Image_Get_Compatible_PixelFormat(void *hCam, const char *pInputPixelFormat, char *pCompatiblePixelFormat, uint32_t size)
{
    PF p;
    (void)hCam;
    if (!pCompatiblePixelFormat || !size || pf_byname(pInputPixelFormat, &p)) return J_ERR_INVALID_PARAMETER;
    snprintf(pCompatiblePixelFormat, size, "%s", p.name);
    return J_ST_SUCCESS;
}

/* ---------------- allocation and conversion ---------------- */
static J_STATUS set_out(const ImageInfo *in, ImageInfo *out, const PF *o, void *buf, size_t size)
{
    ImageInfo t = *in;
    t.PixelFormat = o->code; t.ImageBuffer = buf; t.ImageSize = (uint32_t)size; t.PaddingX = 0;
    t.ImageStatus = IS_Conversion;
    *out = t;
    return J_ST_SUCCESS;
}

J_STATUS J_Image_MallocEx(ImageInfo *AqImageInfo, ImageInfo *BufferInfo, EColorConversionPixelFormat ConversionPixelFormat)
{
    PF pi, po;
    if (!AqImageInfo || !BufferInfo || !AqImageInfo->SizeX || !AqImageInfo->SizeY || pf_get(AqImageInfo->PixelFormat, &pi))
        return J_ERR_INVALID_PARAMETER;
    if (ConversionPixelFormat == CCPF_PF_EXTRACT_ALPHA) {
        if (pi.ch != 4) return J_ERR_INVALID_PARAMETER;
        pf_get(0x01080001, &po);
    } else if (ConversionPixelFormat == CCPF_None) pf_out(&pi, &po);
    else return J_ERR_NOT_IMPLEMENTED;
    size_t n = pf_bytes(&po, AqImageInfo->SizeX, AqImageInfo->SizeY);
    void *buf = n < 0xFFFFFFFFu ? reg_alloc(n) : NULL;
    if (!buf) return J_ERR_ERROR;
    return set_out(AqImageInfo, BufferInfo, &po, buf, n);
}

J_STATUS J_Image_Malloc(ImageInfo *AqImageInfo, ImageInfo *BufferInfo)
{
    return J_Image_MallocEx(AqImageInfo, BufferInfo, CCPF_None);
}

J_STATUS J_Image_Free(ImageInfo *BufferInfo)
{
    if (!BufferInfo) return J_ERR_INVALID_PARAMETER;
    if (!BufferInfo->ImageBuffer) return J_ST_SUCCESS;
    if (!reg_has(BufferInfo->ImageBuffer, 1)) return J_ERR_INVALID_PARAMETER;   /* not ours: leave it */
    BufferInfo->ImageBuffer = NULL;
    BufferInfo->ImageSize = 0;
    return J_ST_SUCCESS;
}

/* Check the output image can hold w x h of format o, then write the samples into it. */
static J_STATUS put_out(const ImageInfo *in, ImageInfo *out, const PF *o, uint32_t w, uint32_t h, uint16_t *s)
{
    if (!out->ImageBuffer || out->ImageSize < pf_bytes(o, w, h)) return J_ERR_INVALID_BUFFER_SIZE;
    Img d = {.p = *o, .w = w, .h = h, .size = out->ImageSize, .buf = out->ImageBuffer, .s = s};
    d.stride = img_stride(o, w, h, 0, d.size);
    img_xfer(&d, 1);
    set_out(in, out, o, out->ImageBuffer, out->ImageSize);
    out->SizeX = w; out->SizeY = h;
    return J_ST_SUCCESS;
}

J_STATUS J_Image_FromRawToImageEx(ImageInfo *AqImageInfo, ImageInfo *BufferInfo, EColorInterpolationAlgorithm BayerAlgorithm,
                                  uint32_t RGain, uint32_t GGain, uint32_t BGain)
{
    Img m;
    PF o;
    (void)BayerAlgorithm;   /* one interpolation (bilinear) serves every algorithm */
    if (!BufferInfo) return J_ERR_INVALID_PARAMETER;
    J_STATUS st = img_load(AqImageInfo, &m);
    if (st) return st;
    pf_out(&m.p, &o);
    size_t n = (size_t)m.w * m.h;
    uint16_t *d = malloc(n * o.ch * 2);
    if (!d) { free(m.s); return J_ERR_ERROR; }
    uint32_t sh = o.bits - m.p.bits, max = pf_max(&o), gain[3] = {RGain, GGain, BGain};
    for (size_t i = 0; i < n; i++) {
        if (o.ch == 1) { d[i] = m.s[i] << sh; continue; }
        uint32_t rgb[3];
        pixel_rgb(&m, i % m.w, i / m.w, rgb);
        for (int c = 0; c < 3; c++) {
            uint64_t v = ((uint64_t)(rgb[c] << sh) * gain[c] + 2048) >> 12;
            d[i * 3 + 2 - c] = v > max ? max : (uint16_t)v;   /* BGR order */
        }
    }
    st = put_out(AqImageInfo, BufferInfo, &o, m.w, m.h, d);
    free(d); free(m.s);
    return st;
}

J_STATUS J_Image_ConvertImage(ImageInfo *InputImageInfo, ImageInfo *OutputImageInfo, EColorConversionPixelFormat ConversionPixelFormat)
{
    if (ConversionPixelFormat == CCPF_None)
        return J_Image_FromRawToImageEx(InputImageInfo, OutputImageInfo, BAY_Standard, 4096, 4096, 4096);
    if (ConversionPixelFormat != CCPF_PF_EXTRACT_ALPHA) return J_ERR_NOT_IMPLEMENTED;
    Img m;
    PF o;
    if (!OutputImageInfo) return J_ERR_INVALID_PARAMETER;
    J_STATUS st = img_load(InputImageInfo, &m);
    if (st) return st;
    if (m.p.ch != 4) { free(m.s); return J_ERR_INVALID_PARAMETER; }
    size_t n = (size_t)m.w * m.h;
    for (size_t i = 0; i < n; i++) m.s[i] = m.s[i * 4 + 3] >> (m.p.bits - 8);   /* alpha plane, 8 bits */
    pf_get(0x01080001, &o);
    st = put_out(InputImageInfo, OutputImageInfo, &o, m.w, m.h, m.s);
    free(m.s);
    return st;
}

/* ---------------- measuring, LUT ---------------- */
static int clip_rect(const RECT *r, uint32_t w, uint32_t h, uint32_t *x0, uint32_t *y0, uint32_t *x1, uint32_t *y1)
{
    int64_t l = r->Left < 0 ? 0 : r->Left, t = r->Top < 0 ? 0 : r->Top;
    int64_t rr = r->Right > (int64_t)w ? (int64_t)w : r->Right, b = r->Bottom > (int64_t)h ? (int64_t)h : r->Bottom;
    if (rr <= l || b <= t) return 0;
    *x0 = l; *y0 = t; *x1 = rr; *y1 = b;
    return 1;
}

J_STATUS J_Image_GetAverage(ImageInfo *BufferInfo, RECT *MeasureRect, PixelValue *RGBAverage)
{
    Img m;
    uint32_t x0, y0, x1, y1;
    if (!MeasureRect || !RGBAverage) return J_ERR_INVALID_PARAMETER;
    J_STATUS st = img_load(BufferInfo, &m);
    if (st) return st;
    if (!clip_rect(MeasureRect, m.w, m.h, &x0, &y0, &x1, &y1)) { free(m.s); return J_ERR_INVALID_PARAMETER; }
    uint64_t sum[3] = {0}, cnt[3] = {0};
    for (uint32_t y = y0; y < y1; y++)
        for (uint32_t x = x0; x < x1; x++)
            for (int k = 0; k < m.p.ch; k++) {
                size_t i = ((size_t)y * m.w + x) * m.p.ch + k;
                int c = sample_col(&m, i);
                if (c == 3) continue;
                for (int j = 0; j < 3; j++)
                    if (c < 0 || c == j) { sum[j] += m.s[i]; cnt[j]++; }
            }
    uint16_t bgr[3];
    for (int j = 0; j < 3; j++) {
        bgr[2 - j] = cnt[j] ? (uint16_t)((sum[j] + cnt[j] / 2) / cnt[j]) : 0;
    }
    memcpy(RGBAverage, bgr, 6);
    free(m.s);
    return J_ST_SUCCESS;
}

J_STATUS J_Image_LUT(ImageInfo *ImageInfo_, LUTInfo *LUTInfo_)
{
    Img m;
    if (!LUTInfo_ || !LUTInfo_->LutR) return J_ERR_INVALID_PARAMETER;
    uint32_t depth = LUTInfo_->PixelDepth, ent = LUTInfo_->LUTEntries;
    if (!ent && depth >= 1 && depth <= 16) ent = 1u << depth;
    if (!depth) while (depth < 16 && (1u << depth) < ent) depth++;
    if (!ent || depth > 16) return J_ERR_INVALID_PARAMETER;
    J_STATUS st = img_load(ImageInfo_, &m);
    if (st) return st;
    const uint32_t *tab[3] = {LUTInfo_->LutR, LUTInfo_->LutG, LUTInfo_->LutB};
    uint32_t bits = m.p.bits, max = pf_max(&m.p);
    size_t n = (size_t)m.w * m.h * m.p.ch;
    for (size_t i = 0; i < n; i++) {
        int c = sample_col(&m, i);
        if (c == 3) continue;
        const uint32_t *t = LUTInfo_->Colors >= 3 && c >= 0 && tab[c] ? tab[c] : tab[0];
        uint32_t v = m.s[i], idx = bits >= depth ? v >> (bits - depth) : v << (depth - bits);
        uint64_t r = t[idx < ent ? idx : ent - 1];
        r = bits >= depth ? r << (bits - depth) : r >> (depth - bits);
        m.s[i] = r > max ? max : (uint16_t)r;
    }
    img_xfer(&m, 1);
    free(m.s);
    return J_ST_SUCCESS;
}

J_STATUS J_Image_FreeLUT(LUTInfo *LUTInfo_)
{
    if (!LUTInfo_) return J_ERR_INVALID_PARAMETER;
    reg_has(LUTInfo_->LutR, 1); reg_has(LUTInfo_->LutG, 1); reg_has(LUTInfo_->LutB, 1);   /* only ours are freed */
    LUTInfo_->LutR = LUTInfo_->LutG = LUTInfo_->LutB = NULL;
    return J_ST_SUCCESS;
}

/* ---------------- rotate, flip ---------------- */
enum { T_CW, T_CCW, T_180, T_FLIPH, T_FLIPV };

/* Source pixel of destination (x, y) for transform t of a w x h image. */
static void src_xy(int t, uint32_t w, uint32_t h, uint32_t x, uint32_t y, uint32_t *sx, uint32_t *sy)
{
    switch (t) {
    case T_CW:    *sx = y;         *sy = h - 1 - x; break;
    case T_CCW:   *sx = w - 1 - y; *sy = x;         break;
    case T_180:   *sx = w - 1 - x; *sy = h - 1 - y; break;
    case T_FLIPH: *sx = w - 1 - x; *sy = y;         break;
    default:      *sx = x;         *sy = h - 1 - y; break;
    }
}

static J_STATUS transform(ImageInfo *ii, int t)
{
    Img m;
    J_STATUS st = img_load(ii, &m);
    if (st) return st;
    int turn = t == T_CW || t == T_CCW, ch = m.p.ch;
    uint32_t w = turn ? m.h : m.w, h = turn ? m.w : m.h, sx, sy;
    uint16_t *d = malloc((size_t)w * h * ch * 2);
    if (!d) { free(m.s); return J_ERR_ERROR; }
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++) {
            src_xy(t, m.w, m.h, x, y, &sx, &sy);
            memcpy(d + ((size_t)y * w + x) * ch, m.s + ((size_t)sy * m.w + sx) * ch, ch * 2);
        }
    if (m.p.kind == K_BAYER && m.w > 1 && m.h > 1) {   /* the mosaic's phase moves with the pixels: relabel */
        uint8_t pat[4];
        for (uint32_t k = 0; k < 4; k++) { src_xy(t, m.w, m.h, k & 1, k >> 1, &sx, &sy); pat[k] = col_at(&m.p, sx, sy); }
        PF q;
        for (int i = 0; pf_entry(i, &q); i++)
            if (q.kind == K_BAYER && q.bits == m.p.bits && q.pack == m.p.pack && (q.code >> 16) == (m.p.code >> 16) &&
                !memcmp(cfa_tab[q.cfa], pat, 4)) {
                ii->PixelFormat = q.code | (ii->PixelFormat & 0x80000000u);
                break;
            }
    }
    free(m.s);
    m.s = d; m.w = w; m.h = h;
    if (turn) { m.stride = img_stride(&m.p, w, h, 0, m.size); ii->PaddingX = 0; ii->SizeX = w; ii->SizeY = h; }
    img_xfer(&m, 1);
    free(d);
    return J_ST_SUCCESS;
}

J_STATUS J_Image_Rotate(ImageInfo *ImageInfo_, ERotateType rotateType)
{
    if (rotateType < ROT_90Cw || rotateType > ROT_180) return J_ERR_INVALID_PARAMETER;
    return transform(ImageInfo_, rotateType == ROT_90Cw ? T_CW : rotateType == ROT_90Ccw ? T_CCW : T_180);
}

J_STATUS J_Image_Flip(ImageInfo *ImageInfo_, EFlipType flipType)
{
    if (flipType != FLIP_Horizontally && flipType != FLIP_Vertically) return J_ERR_INVALID_PARAMETER;
    return transform(ImageInfo_, flipType == FLIP_Horizontally ? T_FLIPH : T_FLIPV);
}

/* ---------------- saving ---------------- */
static void le16(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; }
static void le32(uint8_t *p, uint32_t v) { le16(p, v); le16(p + 2, v >> 16); }

static int write_tiff(FILE *f, uint32_t w, uint32_t h, int ch, int deep, const uint8_t *d, size_t n)
{
    static const uint16_t tags[13] = {256, 257, 258, 259, 262, 273, 277, 278, 279, 282, 283, 284, 296};
    uint8_t hd[200] = {'I', 'I', 42, 0};
    uint32_t bps = deep ? 16 : 8, dataoff = 200;
    uint32_t val[13] = {w, h, ch == 3 ? 170 : bps, 1, ch == 3 ? 2 : 1, dataoff, ch, h, (uint32_t)n, 176, 184, 1, 2};
    le32(hd + 4, 8);
    le16(hd + 8, 13);
    for (int i = 0; i < 13; i++) {
        uint8_t *e = hd + 10 + i * 12;
        int type = (tags[i] == 256 || tags[i] == 257 || (tags[i] >= 273 && tags[i] <= 279 && tags[i] != 277)) ? 4
                   : (tags[i] == 282 || tags[i] == 283) ? 5 : 3;
        le16(e, tags[i]); le16(e + 2, type); le32(e + 4, tags[i] == 258 ? ch : 1);
        if (type == 3 && !(tags[i] == 258 && ch == 3)) le16(e + 8, val[i]); else le32(e + 8, val[i]);
    }
    le32(hd + 166, 0);                                            /* no next IFD */
    for (int c = 0; c < 3; c++) le16(hd + 170 + 2 * c, bps);      /* BitsPerSample for RGB */
    le32(hd + 176, 72); le32(hd + 180, 1); le32(hd + 184, 72); le32(hd + 188, 1);
    return fwrite(hd, 1, sizeof hd, f) != sizeof hd || fwrite(d, 1, n, f) != n;
}

static int write_bmp(FILE *f, uint32_t w, uint32_t h, int ch, const uint8_t *d)
{
    uint32_t row = (w * ch + 3) & ~3u, pal = ch == 1 ? 1024 : 0, off = 54 + pal, size = off + row * h;
    uint8_t hd[54 + 1024] = {'B', 'M'}, *line = calloc(1, row);
    if (!line) return 1;
    le32(hd + 2, size); le32(hd + 10, off); le32(hd + 14, 40); le32(hd + 18, w); le32(hd + 22, h);
    le16(hd + 26, 1); le16(hd + 28, ch * 8); le32(hd + 34, row * h); le32(hd + 38, 2835); le32(hd + 42, 2835);
    if (pal) { le32(hd + 46, 256); for (int i = 0; i < 256; i++) hd[54 + 4 * i] = hd[55 + 4 * i] = hd[56 + 4 * i] = i; }
    int err = fwrite(hd, 1, off, f) != off;
    for (uint32_t y = h; y-- > 0 && !err;) {                       /* bottom-up rows, BGR */
        const uint8_t *s = d + (size_t)y * w * ch;
        for (uint32_t x = 0; x < w; x++)
            for (int c = 0; c < ch; c++) line[x * ch + c] = s[x * ch + (ch == 3 ? 2 - c : 0)];
        err = fwrite(line, 1, row, f) != row;
    }
    free(line);
    return err;
}

struct jerr { struct jpeg_error_mgr m; jmp_buf jb; };
static void jerr_exit(j_common_ptr c) { longjmp(((struct jerr *)c->err)->jb, 1); }

static int write_jpeg(FILE *f, uint32_t w, uint32_t h, int ch, const uint8_t *d, int q)
{
    struct jpeg_compress_struct c;
    struct jerr e;
    c.err = jpeg_std_error(&e.m);
    e.m.error_exit = jerr_exit;
    if (setjmp(e.jb)) { jpeg_destroy_compress(&c); return 1; }
    jpeg_create_compress(&c);
    jpeg_stdio_dest(&c, f);
    c.image_width = w; c.image_height = h; c.input_components = ch;
    c.in_color_space = ch == 3 ? JCS_RGB : JCS_GRAYSCALE;
    jpeg_set_defaults(&c);
    jpeg_set_quality(&c, q, TRUE);
    c.comp_info[0].h_samp_factor = c.comp_info[0].v_samp_factor = 1;   /* no chroma subsampling */
    jpeg_start_compress(&c, TRUE);
    while (c.next_scanline < h) {
        JSAMPROW r = (JSAMPROW)(d + (size_t)c.next_scanline * w * ch);
        jpeg_write_scanlines(&c, &r, 1);
    }
    jpeg_finish_compress(&c);
    jpeg_destroy_compress(&c);
    return 0;
}

static J_STATUS save(ImageInfo *ii, const char *fn, int fmt, int q)
{
    if (!fn || !*fn) return J_ERR_INVALID_FILENAME;
    if (!ii || !ii->ImageBuffer || !ii->ImageSize) return J_ERR_INVALID_PARAMETER;
    Img m = {0};
    uint8_t *d = NULL;
    size_t n = 0;
    int ch = 1, deep = 0;
    if (fmt == SFF_Tiff || fmt == SFF_Jpeg || fmt == SFF_Bmp) {   /* to 8/16-bit grey or RGB (Bayer as its grey mosaic) */
        J_STATUS st = img_load(ii, &m);
        if (st) return st;
        ch = m.p.kind == K_COLOR ? 3 : 1;
        deep = fmt == SFF_Tiff && m.p.bits > 8;
        uint32_t max = pf_max(&m.p);
        size_t px = (size_t)m.w * m.h;
        n = px * ch * (deep ? 2 : 1);
        if (!(d = malloc(n))) { free(m.s); return J_ERR_ERROR; }
        for (size_t i = 0, k = 0; i < px; i++)
            for (int c = 0; c < ch; c++, k++) {
                uint32_t v = m.s[i * m.p.ch + (ch == 3 ? chan_of(&m.p, c) : 0)];
                if (deep) le16(d + 2 * k, (uint32_t)(((uint64_t)v * 65535 + max / 2) / max));
                else d[k] = v >> (m.p.bits - 8);
            }
        free(m.s);
    } else if (fmt != SFF_Elvimex && fmt != SFF_RAW) return J_ERR_INVALID_PARAMETER;
    FILE *f = fopen(fn, "wb");
    if (!f) { free(d); return J_ERR_FILE_IO; }
    int err;
    if (fmt == SFF_Tiff) err = write_tiff(f, m.w, m.h, ch, deep, d, n);
    else if (fmt == SFF_Bmp) err = write_bmp(f, m.w, m.h, ch, d);
    else if (fmt == SFF_Jpeg) err = write_jpeg(f, m.w, m.h, ch, d, q < 1 || q > 100 ? 75 : q);
    else {
        err = 0;
        if (fmt == SFF_Elvimex) {   /* self-describing raw: 64-byte little-endian header, then the buffer as is */
            uint8_t hd[64] = "ELVXRAW1";
            le32(hd + 8, 64); le32(hd + 12, (uint32_t)ii->PixelFormat); le32(hd + 16, ii->SizeX);
            le32(hd + 20, ii->SizeY); le32(hd + 24, ii->ImageSize); le32(hd + 28, ii->OffsetX);
            le32(hd + 32, ii->OffsetY); le32(hd + 36, ii->PaddingX); le32(hd + 40, ii->MissingPackets);
            le32(hd + 44, (uint32_t)ii->TimeStamp); le32(hd + 48, ii->TimeStamp >> 32);
            le32(hd + 52, (uint32_t)ii->BlockID); le32(hd + 56, ii->BlockID >> 32);
            err = fwrite(hd, 1, 64, f) != 64;
        }
        err = err || fwrite(ii->ImageBuffer, 1, ii->ImageSize, f) != ii->ImageSize;
    }
    free(d);
    if (fclose(f) || err) { remove(fn); return J_ERR_FILE_IO; }
    return J_ST_SUCCESS;
}

J_STATUS J_Image_SaveFile(ImageInfo *BufferInfo, const char *FileName)
{
    static const struct { const char *ext; int fmt; } ext[] = {
        {".tif", SFF_Tiff}, {".tiff", SFF_Tiff}, {".jpg", SFF_Jpeg}, {".jpeg", SFF_Jpeg}, {".bmp", SFF_Bmp}, {".raw", SFF_RAW}};
    const char *dot = FileName ? strrchr(FileName, '.') : NULL;
    for (size_t i = 0; dot && !strchr(dot, '/') && i < sizeof ext / sizeof *ext; i++)
        if (!strcasecmp(dot, ext[i].ext)) return save(BufferInfo, FileName, ext[i].fmt, 75);
    return J_ERR_INVALID_FILENAME;
}

J_STATUS J_Image_SaveFileEx(ImageInfo *BufferInfo, const char *FileName, ESaveFileFormat FileFormat, uint8_t EncoderParameter)
{
    return save(BufferInfo, FileName, FileFormat, EncoderParameter);
}

J_STATUS J_Image_SaveFileRaw(ImageInfo *BufferInfo, const char *FileName)
{
    return save(BufferInfo, FileName, SFF_RAW, 0);
}

/* ---------------- processing ---------------- */
/* Red (target 0) / green (target 1) compensation, on colour images. In each ROI ([Left,Right) x
   [Top,Bottom)) a pixel is compensated when every channel is at least its threshold and the target
   channel is the strongest; its channels are then scaled by their gains in percent (0 = unchanged). */
static J_STATUS compensate(ImageInfo *ii, const void *par, int target)
{
    RedCompensationStruct cs;
    Img m;
    uint32_t x0, y0, x1, y1;
    memcpy(&cs, par, sizeof cs);
    J_STATUS st = img_load(ii, &m);
    if (st) return st;
    if (m.p.kind != K_COLOR) { free(m.s); return J_ERR_INVALID_PARAMETER; }
    uint32_t max = pf_max(&m.p);
    for (uint32_t k = 0; k < cs.NumOfROI && k < 10; k++) {
        const ColorCompensationROIStruct *r = &cs.ColorCompensationROI[k];
        uint32_t thr[3] = {r->RThreshold, r->GThreshold, r->BThreshold}, gain[3] = {r->RGain, r->GGain, r->BGain};
        if (!clip_rect(&r->RectOfROI, m.w, m.h, &x0, &y0, &x1, &y1)) continue;
        for (uint32_t y = y0; y < y1; y++)
            for (uint32_t x = x0; x < x1; x++) {
                uint16_t *px = m.s + ((size_t)y * m.w + x) * m.p.ch;
                uint32_t v[3], ok = 1;
                for (int c = 0; c < 3; c++) { v[c] = px[chan_of(&m.p, c)]; ok &= v[c] >= thr[c]; }
                if (!ok || v[target] < v[0] || v[target] < v[1] || v[target] < v[2]) continue;
                for (int c = 0; c < 3; c++) {
                    uint64_t nv = gain[c] ? (uint64_t)v[c] * gain[c] / 100 : v[c];
                    px[chan_of(&m.p, c)] = nv > max ? max : (uint16_t)nv;
                }
            }
    }
    img_xfer(&m, 1);
    free(m.s);
    return J_ST_SUCCESS;
}

/* Lens undistortion: for every output pixel, the source position in the distorted input (Brown model
   with radial k1..k3 and tangential p1, p2 about the optical centre). */
typedef struct { uint32_t w, h; float xy[]; } UMap;

static UMap *umap_make(const UndistortStruct *u, uint32_t w, uint32_t h)
{
    if (u->FocalLengthX == 0 || u->FocalLengthY == 0 || !w || !h || (size_t)w * h > (1u << 28)) return NULL;
    UMap *mp = reg_alloc(sizeof *mp + (size_t)w * h * 2 * sizeof(float));
    if (!mp) return NULL;
    mp->w = w; mp->h = h;
    for (uint32_t y = 0, i = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++, i++) {
            double a = (x - u->OpticalCenterX) / u->FocalLengthX, b = (y - u->OpticalCenterY) / u->FocalLengthY;
            double r2 = a * a + b * b, rad = 1 + r2 * (u->CoeffK1 + r2 * (u->CoeffK2 + r2 * u->CoeffK3));
            double xd = a * rad + 2 * u->CoeffP1 * a * b + u->CoeffP2 * (r2 + 2 * a * a);
            double yd = b * rad + u->CoeffP1 * (r2 + 2 * b * b) + 2 * u->CoeffP2 * a * b;
            mp->xy[2 * i] = xd * u->FocalLengthX + u->OpticalCenterX;
            mp->xy[2 * i + 1] = yd * u->FocalLengthY + u->OpticalCenterY;
        }
    return mp;
}

static J_STATUS undistort(ImageInfo *in, ImageInfo *out, const void *par)
{
    UndistortStruct u;
    Img m;
    memcpy(&u, par, sizeof u);
    J_STATUS st = img_load(in, &m);
    if (st) return st;
    UMap *mp = u.InternalUndistortMap;
    if (!mp) { free(m.s); return J_ERR_NOT_INITIALIZED; }   /* the map is made by LensDistortionMapInit */
    if (!reg_has(mp, 0) || mp->w != m.w || mp->h != m.h) mp = NULL;
    if (!mp) { free(m.s); return J_ERR_INVALID_PARAMETER; }
    int ch = m.p.ch, step = m.p.kind == K_BAYER ? 2 : 1;   /* Bayer: interpolate within each colour's lattice */
    uint16_t *d = calloc((size_t)m.w * m.h * ch, 2);
    if (!d) { free(m.s); return J_ERR_ERROR; }
    for (uint32_t y = 0, i = 0; y < m.h; y++)
        for (uint32_t x = 0; x < m.w; x++, i++) {
            int ox = step == 2 ? x & 1 : 0, oy = step == 2 ? y & 1 : 0;
            double fx = (mp->xy[2 * i] - ox) / step, fy = (mp->xy[2 * i + 1] - oy) / step;
            if (u.InterpolationType != INTERP_BiLinear) { fx = floor(fx + 0.5); fy = floor(fy + 0.5); }
            double x0 = floor(fx), y0 = floor(fy), ax = fx - x0, ay = fy - y0;
            for (int c = 0; c < ch; c++) {
                double acc = 0, wsum = 0;
                for (int k = 0; k < 4; k++) {
                    double wt = (k & 1 ? ax : 1 - ax) * (k & 2 ? ay : 1 - ay);
                    double sx = (x0 + (k & 1)) * step + ox, sy = (y0 + (k >> 1)) * step + oy;
                    if (wt <= 0 || sx < 0 || sy < 0 || sx >= m.w || sy >= m.h) continue;
                    acc += wt * m.s[((size_t)sy * m.w + (size_t)sx) * ch + c]; wsum += wt;
                }
                d[(size_t)i * ch + c] = wsum > 0.999 ? (uint16_t)(acc / wsum + 0.5) : 0;   /* outside the input: black */
            }
        }
    if (out == in) { free(m.s); m.s = d; img_xfer(&m, 1); st = J_ST_SUCCESS; }
    else { st = put_out(in, out, &m.p, m.w, m.h, d); if (!st) out->PixelFormat = in->PixelFormat; free(m.s); }
    free(d);
    return st;
}

J_STATUS J_Image_ProcessingEx(ImageInfo *InputImageInfo, ImageInfo *OutputImageInfo, EProcessFunctionType ProcessingFunction, void *Parameters)
{
    if (!InputImageInfo || !Parameters) return J_ERR_INVALID_PARAMETER;
    switch (ProcessingFunction) {
    case PF_RedCompensation: case PF_RedCompensationMulti: return compensate(InputImageInfo, Parameters, 0);
    case PF_GreenCompensation: case PF_GreenCompensationMulti: return compensate(InputImageInfo, Parameters, 1);
    case PF_LensDistortion: case PF_LensDistortionMulti:
        return OutputImageInfo ? undistort(InputImageInfo, OutputImageInfo, Parameters) : J_ERR_INVALID_PARAMETER;
    case PF_LensDistortionMapInit: {   /* the map pointer goes into InternalUndistortMap (offset 80) */
        UMap *mp = umap_make(Parameters, InputImageInfo->SizeX, InputImageInfo->SizeY);
        if (!mp) return J_ERR_INVALID_PARAMETER;
        ((UndistortStruct *)Parameters)->InternalUndistortMap = mp;
        return J_ST_SUCCESS;
    }
    case PF_LensDistortionMapFree: {
        UndistortStruct *u = Parameters;
        if (u->InternalUndistortMap && !reg_has(u->InternalUndistortMap, 1)) return J_ERR_INVALID_PARAMETER;
        u->InternalUndistortMap = NULL;
        return J_ST_SUCCESS;
    }
    default: return J_ERR_INVALID_PARAMETER;
    }
}

J_STATUS J_Image_Processing(ImageInfo *ImageInfo_, EProcessFunctionType ProcessingFunction, void *Parameters)
{
    return J_Image_ProcessingEx(ImageInfo_, ImageInfo_, ProcessingFunction, Parameters);
}
