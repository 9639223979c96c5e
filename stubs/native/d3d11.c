/*
 * d3d11 - stand-in for the Direct3D 11 / DXGI runtime (d3d11.dll), which exists only on
 * Windows. SharpDX.Direct3D11 and SharpDX.DXGI (the real packages) call D3D11CreateDevice and
 * then the COM methods below; the canvas's DeviceContextRender uses them to create a device,
 * a swap chain on the canvas window and its back buffer. This stand-in renders nothing: it
 * hands out small COM objects that keep the swap chain description (window handle, size), so
 * the Direct2D stand-in (stubs/SharpDX.Direct2D1) can find the window the back buffer belongs
 * to and draw into it with System.Drawing. Only the entry points and COM slots that are called
 * are implemented; every other slot answers S_OK without doing anything.
 */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef int32_t HRESULT;
#define S_OK 0
#define E_POINTER ((HRESULT)0x80004003)

/* DXGI_SWAP_CHAIN_DESC as laid out on 64-bit: mode desc (28 bytes), sample desc, usage, count,
 * window handle at offset 48, windowed, swap effect, flags. */
typedef struct {
    uint32_t width, height, refreshNum, refreshDen, format, scanline, scaling;
    uint32_t sampleCount, sampleQuality;
    uint32_t usage, bufferCount;
    void *window;
    int32_t windowed;
    uint32_t swapEffect, flags;
} SwapChainDesc;

typedef struct Obj {
    void **vtbl;
    long refs;
    struct Obj *parent;
    SwapChainDesc desc;
} Obj;

#define SLOTS 32
static void *root_vtbl[SLOTS], *swap_vtbl[SLOTS], *surface_vtbl[SLOTS];
static int initialized;

static Obj *new_obj(void **vtbl, Obj *parent)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->vtbl = vtbl;
    o->refs = 1;
    o->parent = parent;
    if (parent) parent->refs++;
    return o;
}

static HRESULT ok(void) { return S_OK; }

static HRESULT query_interface(Obj *self, const void *riid, void **out)
{
    (void)riid;
    if (!out) return E_POINTER;
    self->refs++;
    *out = self;
    return S_OK;
}

static uint32_t add_ref(Obj *self) { return (uint32_t)++self->refs; }

static uint32_t release(Obj *self)
{
    long left = --self->refs;
    if (left <= 0) {
        if (self->parent) release(self->parent);
        free(self);
        return 0;
    }
    return (uint32_t)left;
}

/* IDXGIObject::GetParent: the device, adapter and factory are one object; a swap chain's
 * parent is that object, and a back buffer's parent is its swap chain. */
static HRESULT get_parent(Obj *self, const void *riid, void **out)
{
    Obj *p = self->parent ? self->parent : self;
    (void)riid;
    if (!out) return E_POINTER;
    p->refs++;
    *out = p;
    return S_OK;
}

/* IDXGIFactory::CreateSwapChain */
static HRESULT create_swap_chain(Obj *self, void *device, const SwapChainDesc *desc, void **out)
{
    Obj *sc;
    (void)device;
    if (!desc || !out) return E_POINTER;
    sc = new_obj(swap_vtbl, self);
    sc->desc = *desc;
    *out = sc;
    return S_OK;
}

/* IDXGISwapChain::GetBuffer: the back buffer shares the swap chain's description. */
static HRESULT get_buffer(Obj *self, uint32_t index, const void *riid, void **out)
{
    Obj *s;
    (void)index; (void)riid;
    if (!out) return E_POINTER;
    s = new_obj(surface_vtbl, self);
    s->desc = self->desc;
    *out = s;
    return S_OK;
}

/* IDXGISwapChain::GetFullscreenState: always windowed. */
static HRESULT get_fullscreen_state(Obj *self, int32_t *fullscreen, void **target)
{
    (void)self;
    if (fullscreen) *fullscreen = 0;
    if (target) *target = NULL;
    return S_OK;
}

/* IDXGISwapChain::GetDesc */
static HRESULT get_desc(Obj *self, SwapChainDesc *desc)
{
    if (!desc) return E_POINTER;
    *desc = self->desc;
    return S_OK;
}

/* IDXGISwapChain::ResizeBuffers: zero width or height means "the window's size", which the
 * Direct2D stand-in reads from the window itself. */
static HRESULT resize_buffers(Obj *self, uint32_t count, uint32_t width, uint32_t height, uint32_t format, uint32_t flags)
{
    if (count) self->desc.bufferCount = count;
    self->desc.width = width;
    self->desc.height = height;
    if (format) self->desc.format = format;
    self->desc.flags = flags;
    return S_OK;
}

/* IDXGISurface::GetDesc: width, height, format, sample description. */
static HRESULT surface_get_desc(Obj *self, uint32_t *desc)
{
    if (!desc) return E_POINTER;
    desc[0] = self->desc.width;
    desc[1] = self->desc.height;
    desc[2] = self->desc.format;
    desc[3] = self->desc.sampleCount;
    desc[4] = self->desc.sampleQuality;
    return S_OK;
}

static void init_vtables(void)
{
    int i;
    if (initialized) return;
    for (i = 0; i < SLOTS; i++)
        root_vtbl[i] = swap_vtbl[i] = surface_vtbl[i] = (void *)ok;
    root_vtbl[0] = swap_vtbl[0] = surface_vtbl[0] = (void *)query_interface;
    root_vtbl[1] = swap_vtbl[1] = surface_vtbl[1] = (void *)add_ref;
    root_vtbl[2] = swap_vtbl[2] = surface_vtbl[2] = (void *)release;
    root_vtbl[6] = swap_vtbl[6] = surface_vtbl[6] = (void *)get_parent;
    root_vtbl[10] = (void *)create_swap_chain;
    swap_vtbl[9] = (void *)get_buffer;
    swap_vtbl[11] = (void *)get_fullscreen_state;
    swap_vtbl[12] = (void *)get_desc;
    swap_vtbl[13] = (void *)resize_buffers;
    surface_vtbl[8] = (void *)surface_get_desc;
    initialized = 1;
}

HRESULT D3D11CreateDevice(void *adapter, int32_t driverType, void *software, uint32_t flags,
                          const int32_t *featureLevels, uint32_t featureLevelCount, uint32_t sdkVersion,
                          void **device, int32_t *featureLevel, void **immediateContext)
{
    (void)adapter; (void)driverType; (void)software; (void)flags; (void)sdkVersion;
    init_vtables();
    if (featureLevel)
        *featureLevel = (featureLevels && featureLevelCount) ? featureLevels[0] : 0xb000;
    if (immediateContext) *immediateContext = NULL;
    if (device) *device = new_obj(root_vtbl, NULL);
    return S_OK;
}
