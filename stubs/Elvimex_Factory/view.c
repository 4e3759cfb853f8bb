/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll): the display (view windows). It draws
   nothing: a window is a record of its frame rectangle, maximum image size, parent, options, image
   offset and zoom, callback, and the last image shown (a copy) with a count of images shown. Offset
   and zoom changes are reported to the registered callback as J_IVW_CB_ZOOM_POS, without holding the
   lock, since the C# callback calls J_Image_GetImageOffsetEx. */
#include "elvimex.h"
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct Win {
    struct Win *next;
    EIVWWindowType type;
    char name[128];
    RECT frame;
    SIZE max;
    void *parent;
    POINT off;
    double zx, zy;
    int mouse_zoom, mouse_cursor;
    J_IVW_CALLBACK cb;
    void *cb_obj;
    uint64_t shown;      /* images shown */
    ImageInfo last;      /* the last image shown; last.ImageBuffer points to copy */
    void *copy;
    size_t copy_cap;
} Win;

static pthread_mutex_t win_mx = PTHREAD_MUTEX_INITIALIZER;
static Win *wins;

/* The open window for handle h (lock held), or NULL. */
static Win *win_find(void *h)
{
    for (Win *w = wins; w && h; w = w->next)
        if (w == h) return w;
    return NULL;
}

J_STATUS J_Image_OpenViewWindowEx(EIVWWindowType WindowType, const char *WindowName, RECT *FrameRect, SIZE *MaxSize,
                                  void *hParent, void **WindowHandle)
{
    if (!WindowHandle) return J_ERR_INVALID_PARAMETER;
    *WindowHandle = NULL;
    if (WindowType < IVW_Overlapped || WindowType > IVW_OverlappedStretch) return J_ERR_INVALID_PARAMETER;
    if ((WindowType == IVW_Child || WindowType == IVW_ChildStretch) && !hParent) return J_ERR_INVALID_HANDLE;
    Win *w = calloc(1, sizeof *w);
    if (!w) return J_ERR_ERROR;
    w->type = WindowType;
    if (WindowName) strncpy(w->name, WindowName, sizeof w->name - 1);
    w->frame = FrameRect ? *FrameRect : (RECT){0, 0, 320, 240};
    if (MaxSize) w->max = *MaxSize;
    w->parent = hParent;
    w->zx = w->zy = 100.0;   /* the whole image */
    pthread_mutex_lock(&win_mx);
    w->next = wins;
    wins = w;
    pthread_mutex_unlock(&win_mx);
    *WindowHandle = w;
    return J_ST_SUCCESS;
}

J_STATUS J_Image_CloseViewWindow(void *WindowHandle)
{
    pthread_mutex_lock(&win_mx);
    Win **pp = &wins;
    while (*pp && *pp != WindowHandle) pp = &(*pp)->next;
    Win *w = WindowHandle ? *pp : NULL;
    if (w) *pp = w->next;
    pthread_mutex_unlock(&win_mx);
    if (!w) return J_ERR_INVALID_HANDLE;
    free(w->copy);
    free(w);
    return J_ST_SUCCESS;
}

J_STATUS J_Image_ShowImageEx(void *WindowHandle, ImageInfo *AqImageInfo, EColorInterpolationAlgorithm BayerAlgorithm,
                             uint32_t RGain, uint32_t GGain, uint32_t BGain)
{
    (void)BayerAlgorithm; (void)RGain; (void)GGain; (void)BGain;
    J_STATUS st = J_ST_SUCCESS;
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (!w) st = J_ERR_INVALID_HANDLE;
    else if (!AqImageInfo || !AqImageInfo->ImageBuffer || !AqImageInfo->SizeX || !AqImageInfo->SizeY) st = J_ERR_INVALID_PARAMETER;
    else {
        size_t n = AqImageInfo->ImageSize;
        if (n > w->copy_cap) {
            void *p = realloc(w->copy, n);
            if (p) { w->copy = p; w->copy_cap = n; }
        }
        if (n > w->copy_cap) st = J_ERR_ERROR;
        else {
            memcpy(w->copy, AqImageInfo->ImageBuffer, n);
            w->last = *AqImageInfo;
            w->last.ImageBuffer = w->copy;
            w->shown++;
        }
    }
    pthread_mutex_unlock(&win_mx);
    return st;
}

/* Store offset and zoom; report a change to the window's callback outside the lock. */
static J_STATUS set_offset(void *WindowHandle, const POINT *Offset, double zx, double zy)
{
    if (!Offset || !(zx > 0) || !(zy > 0)) return WindowHandle ? J_ERR_INVALID_PARAMETER : J_ERR_INVALID_HANDLE;
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (!w) { pthread_mutex_unlock(&win_mx); return J_ERR_INVALID_HANDLE; }
    int changed = w->off.X != Offset->X || w->off.Y != Offset->Y || w->zx != zx || w->zy != zy;
    w->off = *Offset; w->zx = zx; w->zy = zy;
    J_IVW_CALLBACK cb = changed ? w->cb : NULL;
    IVWCallbackValue v;
    memset(&v, 0, sizeof v);
    v.ZoomPosValue = (ZoomPos){*Offset, zx, zy};
    pthread_mutex_unlock(&win_mx);
    if (cb) cb(WindowHandle, J_IVW_CB_ZOOM_POS, &v);
    return J_ST_SUCCESS;
}

J_STATUS J_Image_SetImageOffset(void *WindowHandle, POINT *Offset, int32_t ZoomRatio)
{
    return set_offset(WindowHandle, Offset, ZoomRatio, ZoomRatio);
}

J_STATUS J_Image_SetImageOffsetEx(void *WindowHandle, POINT *Offset, double ZoomRatioX, double ZoomRatioY)
{
    return set_offset(WindowHandle, Offset, ZoomRatioX, ZoomRatioY);
}

J_STATUS J_Image_GetImageOffsetEx(void *WindowHandle, POINT *Offset, double *ZoomRatioX, double *ZoomRatioY)
{
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (w) {
        if (Offset) *Offset = w->off;
        if (ZoomRatioX) *ZoomRatioX = w->zx;
        if (ZoomRatioY) *ZoomRatioY = w->zy;
    }
    pthread_mutex_unlock(&win_mx);
    return w ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

J_STATUS J_Image_GetFrameWindowRect(void *WindowHandle, RECT *Rect)
{
    if (!Rect) return J_ERR_INVALID_PARAMETER;
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (w) *Rect = w->frame;
    pthread_mutex_unlock(&win_mx);
    return w ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}

J_STATUS J_Image_SetViewWindowOption(void *WindowHandle, EIVWOptionType Option, IVWOptionValue *OptionValue)
{
    J_STATUS st = J_ST_SUCCESS;
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (!w) st = J_ERR_INVALID_HANDLE;
    else if (!OptionValue) st = J_ERR_INVALID_PARAMETER;
    else if (Option == IVWO_MouseZoom) w->mouse_zoom = *(uint8_t *)OptionValue != 0;     /* C# bool: byte 0 */
    else if (Option == IVWO_MouseCursor) w->mouse_cursor = *(uint8_t *)OptionValue != 0;
    else if (Option != IVWO_CallbackMask && Option != IVWO_DoubleBuffering) st = J_ERR_INVALID_PARAMETER;
    pthread_mutex_unlock(&win_mx);
    return st;
}

J_STATUS J_Image_SetViewWindowCallback(void *WindowHandle, void *CBObject, J_IVW_CALLBACK CallbackDelegate)
{
    pthread_mutex_lock(&win_mx);
    Win *w = win_find(WindowHandle);
    if (w) { w->cb = CallbackDelegate; w->cb_obj = CBObject; }
    pthread_mutex_unlock(&win_mx);
    return w ? J_ST_SUCCESS : J_ERR_INVALID_HANDLE;
}
