/*
 * Stand-in for the native Utility.dll image library, which is not part of this code.
 * Only the entry points that 026 Utility's wrappers reach from the programs are here.
 * Built by the build into libUtility.so beside each program (see Directory.Build.targets).
 *
 * Plain image work, done for real: getSubGray, getSubGray1, getSubGrayFromDIB, getSubGrayFromDIB1,
 * getSubDIB1 (crops, rotated crops), clearSubGray, monolize (Otsu binarisation), getBrightDark,
 * getLayerFromDIB, DIB2Mono, getOutBox (minimum-area box of the pixels above a threshold),
 * erode, expand (3x3 min/max), skewVerticalDIB, removeVerLine.
 * Proprietary matching, replaced by simple stand-ins that compute their answer from the input:
 * getMatchCoef and adjustOutBoxOfSample(Old) (correlation of the sample's box with the layer
 * thumbnail's box), findMarkDetail(TemplateHaveMask) (normalised cross-correlation search),
 * cutCornor (trims one-pixel spikes, fills one-pixel notches).
 * Validate is the licence check: this stand-in always refuses and ends the process.
 * PrebuildCudaEnv reports that there is no CUDA.
 *
 * Angles are in degrees; a box (centre, width, height, angle) maps its own (x, y) to the image by
 * x' = cos*x - sin*y, y' = sin*x + cos*y, as Tools.RotateVector does. Box corners and centres are
 * in edge coordinates (pixel x spans x..x+1), so an upright crop about ROI.X + ROI.Width / 2 reads
 * exactly the ROI's pixels. Rows of a DIB (BGR, 3 bytes a
 * pixel) whose stride is not passed are 4-byte aligned.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char u8;

#define DIB_STRIDE(w) ((((w) * 3) + 3) & ~3)
#define DEG2RAD(a) ((a) * 3.14159265358979323846 / 180.0)

static int clampi(int v, int lo, int hi) { return v < lo ? lo : (v > hi ? hi : v); }

/* Bilinear sample of channel ch of an image with bpp bytes a pixel; 0 outside the image. */
static float sample_bilinear(const u8 *img, int w, int stride, int h, int bpp, int ch, float x, float y)
{
    if (x < 0 || y < 0 || x > w - 1 || y > h - 1)
        return 0;
    int x0 = (int)x, y0 = (int)y;
    int x1 = x0 + 1 < w ? x0 + 1 : x0, y1 = y0 + 1 < h ? y0 + 1 : y0;
    float fx = x - x0, fy = y - y0;
    const u8 *r0 = img + (long)y0 * stride, *r1 = img + (long)y1 * stride;
    float a = r0[x0 * bpp + ch] * (1 - fx) + r0[x1 * bpp + ch] * fx;
    float b = r1[x0 * bpp + ch] * (1 - fx) + r1[x1 * bpp + ch] * fx;
    return a * (1 - fy) + b * fy;
}

static float dib_gray_at(const u8 *dib, int w, int stride, int h, float x, float y)
{
    return 0.114f * sample_bilinear(dib, w, stride, h, 3, 0, x, y)
         + 0.587f * sample_bilinear(dib, w, stride, h, 3, 1, x, y)
         + 0.299f * sample_bilinear(dib, w, stride, h, 3, 2, x, y);
}

static u8 to_byte(float v) { return (u8)(v < 0 ? 0 : (v > 255 ? 255 : v + 0.5f)); }

/* ---- crops ---------------------------------------------------------------------------------- */

void getSubGray(const u8 *gray, int w, int stride, int h, u8 *sub, int wSub, int strideSub, int hSub, int sx, int sy)
{
    for (int j = 0; j < hSub; j++)
    {
        u8 *d = sub + (long)j * strideSub;
        int y = sy + j;
        for (int i = 0; i < wSub; i++)
        {
            int x = sx + i;
            d[i] = (x >= 0 && x < w && y >= 0 && y < h) ? gray[(long)y * stride + x] : 0;
        }
    }
}

/* The sub image is centred on (cenx, ceny) and turned by angle. */
void getSubGray1(const u8 *gray, int w, int stride, int h, u8 *sub, int wSub, int strideSub, int hSub, float cenx, float ceny, float angle)
{
    double c = cos(DEG2RAD(angle)), s = sin(DEG2RAD(angle));
    for (int j = 0; j < hSub; j++)
        for (int i = 0; i < wSub; i++)
        {
            double dx = i + 0.5 - wSub / 2.0, dy = j + 0.5 - hSub / 2.0;
            sub[(long)j * strideSub + i] = to_byte(sample_bilinear(gray, w, stride, h, 1, 0,
                (float)(cenx + c * dx - s * dy - 0.5), (float)(ceny + s * dx + c * dy - 0.5)));
        }
}

void getSubGrayFromDIB(const u8 *dib, int w, int h, u8 *sub, int wSub, int strideSub, int hSub, int sx, int sy)
{
    int stride = DIB_STRIDE(w);
    for (int j = 0; j < hSub; j++)
        for (int i = 0; i < wSub; i++)
            sub[(long)j * strideSub + i] = to_byte(dib_gray_at(dib, w, stride, h, (float)(sx + i), (float)(sy + j)));
}

void getSubGrayFromDIB1(const u8 *dib, int w, int h, u8 *sub, int wSub, int strideSub, int hSub, float cenx, float ceny, float angle)
{
    int stride = DIB_STRIDE(w);
    double c = cos(DEG2RAD(angle)), s = sin(DEG2RAD(angle));
    for (int j = 0; j < hSub; j++)
        for (int i = 0; i < wSub; i++)
        {
            double dx = i + 0.5 - wSub / 2.0, dy = j + 0.5 - hSub / 2.0;
            sub[(long)j * strideSub + i] = to_byte(dib_gray_at(dib, w, stride, h,
                (float)(cenx + c * dx - s * dy - 0.5), (float)(ceny + s * dx + c * dy - 0.5)));
        }
}

void getSubDIB1(const u8 *dib, int w, int h, u8 *sub, int wSub, int hSub, int cenX, int cenY, float angle)
{
    int stride = DIB_STRIDE(w), strideSub = DIB_STRIDE(wSub);
    double c = cos(DEG2RAD(angle)), s = sin(DEG2RAD(angle));
    for (int j = 0; j < hSub; j++)
        for (int i = 0; i < wSub; i++)
        {
            double dx = i + 0.5 - wSub / 2.0, dy = j + 0.5 - hSub / 2.0;
            float x = (float)(cenX + c * dx - s * dy - 0.5), y = (float)(cenY + s * dx + c * dy - 0.5);
            for (int ch = 0; ch < 3; ch++)
                sub[(long)j * strideSub + i * 3 + ch] = to_byte(sample_bilinear(dib, w, stride, h, 3, ch, x, y));
        }
}

/* Clears the rectangle (clipped to the image) to 0, the background of a binarised label. */
void clearSubGray(u8 *gray, int w, int stride, int h, int sx, int sy, int width, int height)
{
    int x0 = clampi(sx, 0, w), x1 = clampi(sx + width, 0, w);
    int y0 = clampi(sy, 0, h), y1 = clampi(sy + height, 0, h);
    for (int y = y0; y < y1; y++)
        if (x1 > x0)
            memset(gray + (long)y * stride + x0, 0, x1 - x0);
}

/* ---- levels --------------------------------------------------------------------------------- */

static void histogram(const u8 *gray, int w, int stride, int h, long hist[256])
{
    memset(hist, 0, 256 * sizeof(long));
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            hist[gray[(long)y * stride + x]]++;
}

static int otsu(const long hist[256])
{
    double total = 0, sum = 0;
    for (int i = 0; i < 256; i++) { total += hist[i]; sum += (double)i * hist[i]; }
    double wB = 0, sumB = 0, best = -1;
    int t = 127;
    for (int i = 0; i < 256; i++)
    {
        wB += hist[i];
        if (wB == 0) continue;
        double wF = total - wB;
        if (wF == 0) break;
        sumB += (double)i * hist[i];
        double mB = sumB / wB, mF = (sum - sumB) / wF;
        double between = wB * wF * (mB - mF) * (mB - mF);
        if (between > best) { best = between; t = i; }
    }
    return t;
}

/* Binarises in place with the Otsu threshold: above it 255, else 0. */
void monolize(u8 *gray, int w, int stride, int h)
{
    long hist[256];
    histogram(gray, w, stride, h, hist);
    int t = otsu(hist);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            u8 *p = gray + (long)y * stride + x;
            *p = *p > t ? 255 : 0;
        }
}

/* Darkest and brightest levels, taken at the 1st and 99th percentile so that single noisy pixels
 * do not decide them. */
void getBrightDark(const u8 *gray, int w, int stride, int h, int *darkness, int *brightness)
{
    long hist[256], total = (long)w * h, acc = 0;
    histogram(gray, w, stride, h, hist);
    long lo = total / 100, hi = total - total / 100;
    int d = 0, b = 255;
    for (int i = 0; i < 256; i++) { acc += hist[i]; if (acc > lo) { d = i; break; } }
    acc = 0;
    for (int i = 0; i < 256; i++) { acc += hist[i]; if (acc >= hi) { b = i; break; } }
    *darkness = total > 0 ? d : 0;
    *brightness = total > 0 ? b : 0;
}

/* ---- layers --------------------------------------------------------------------------------- */

/*
 * V1, V2, V3 are the layer colour's levels in the DIB's byte order (B, G, R), Err1..3 the tolerance
 * on each. nColorType 0 compares the levels themselves; any other type (the wrapper passes 2)
 * compares the mix: the target is scaled to the pixel's own brightness first. A pixel of the layer
 * keeps its brightness (mean of the three channels), any other pixel becomes 0.
 */
void getLayerFromDIB(const u8 *dib, u8 *gray, int w, int strideGray, int h, int v1, int v2, int v3, int colorType,
    int err1, int err2, int err3, unsigned char useCuda)
{
    int stride = DIB_STRIDE(w);
    float v[3] = { (float)v1, (float)v2, (float)v3 }, e[3] = { (float)err1, (float)err2, (float)err3 };
    float vsum = v[0] + v[1] + v[2];
    (void)useCuda;
    for (int y = 0; y < h; y++)
    {
        const u8 *s = dib + (long)y * stride;
        u8 *d = gray + (long)y * strideGray;
        for (int x = 0; x < w; x++)
        {
            float c[3] = { s[x * 3], s[x * 3 + 1], s[x * 3 + 2] };
            float scale = colorType == 0 || vsum <= 0 ? 1.0f : (c[0] + c[1] + c[2]) / vsum;
            int match = 1;
            for (int k = 0; k < 3 && match; k++)
                if (fabsf(c[k] - v[k] * scale) > e[k] + 0.5f)
                    match = 0;
            d[x] = match ? (u8)((c[0] + c[1] + c[2]) / 3 + 0.5f) : 0;
        }
    }
}

/* Channel nChannel (0 B, 1 G, 2 R) of the DIB: 255 where it reaches nThresh, else 0. */
void DIB2Mono(const u8 *dib, u8 *mono, int w, int strideGray, int h, int channel, int thresh)
{
    int stride = DIB_STRIDE(w);
    channel = clampi(channel, 0, 2);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            mono[(long)y * strideGray + x] = dib[(long)y * stride + x * 3 + channel] >= thresh ? 255 : 0;
}

/* ---- outbox --------------------------------------------------------------------------------- */

typedef struct { double x, y; } pt;

static double cross(pt o, pt a, pt b) { return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x); }

static int pt_cmp(const void *a, const void *b)
{
    const pt *p = a, *q = b;
    if (p->x != q->x) return p->x < q->x ? -1 : 1;
    if (p->y != q->y) return p->y < q->y ? -1 : 1;
    return 0;
}

/*
 * Minimum-area box around the pixels above thresh (their corners, so that an upright w x h block
 * gives exactly w x h). Returns 0 when no pixel is above thresh.
 */
static int outbox_of(const u8 *gray, int w, int stride, int h, int thresh, float *cx, float *cy, float *angle, float *bw, float *bh)
{
    pt *pts = malloc(sizeof(pt) * 4 * (size_t)(h > 0 ? h : 1));
    int n = 0;
    for (int y = 0; y < h; y++)
    {
        const u8 *r = gray + (long)y * stride;
        int l = -1, rr = -1;
        for (int x = 0; x < w; x++)
            if (r[x] > thresh) { if (l < 0) l = x; rr = x; }
        if (l < 0) continue;
        pts[n++] = (pt){ l, y };
        pts[n++] = (pt){ l, y + 1 };
        pts[n++] = (pt){ rr + 1, y };
        pts[n++] = (pt){ rr + 1, y + 1 };
    }
    *cx = *cy = *angle = *bw = *bh = 0;
    if (n == 0) { free(pts); return 0; }
    qsort(pts, n, sizeof(pt), pt_cmp);
    pt *hull = malloc(sizeof(pt) * 2 * (size_t)n);
    int k = 0;
    for (int i = 0; i < n; i++)
    {
        while (k >= 2 && cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
        hull[k++] = pts[i];
    }
    for (int i = n - 2, t = k + 1; i >= 0; i--)
    {
        while (k >= t && cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
        hull[k++] = pts[i];
    }
    if (k > 1) k--;
    double bestArea = -1;
    for (int i = 0; i < k; i++)
    {
        pt a = hull[i], b = hull[(i + 1) % k];
        double ex = b.x - a.x, ey = b.y - a.y, len = sqrt(ex * ex + ey * ey);
        if (len <= 0) continue;
        ex /= len; ey /= len;
        double minu = 1e30, maxu = -1e30, minv = 1e30, maxv = -1e30;
        for (int j = 0; j < k; j++)
        {
            double u = hull[j].x * ex + hull[j].y * ey, v = -hull[j].x * ey + hull[j].y * ex;
            if (u < minu) minu = u;
            if (u > maxu) maxu = u;
            if (v < minv) minv = v;
            if (v > maxv) maxv = v;
        }
        double area = (maxu - minu) * (maxv - minv);
        if (bestArea < 0 || area < bestArea - 1e-9)
        {
            double cu = (minu + maxu) / 2, cv = (minv + maxv) / 2;
            double a0 = atan2(ey, ex) * 180.0 / 3.14159265358979323846, W = maxu - minu, H = maxv - minv;
            while (a0 > 45) { a0 -= 90; double t = W; W = H; H = t; }
            while (a0 <= -45) { a0 += 90; double t = W; W = H; H = t; }
            bestArea = area;
            *cx = (float)(cu * ex - cv * ey);
            *cy = (float)(cu * ey + cv * ex);
            *angle = (float)a0;
            *bw = (float)W;
            *bh = (float)H;
        }
    }
    if (bestArea < 0)
    {
        /* A single point or a straight run: its box is degenerate. */
        *cx = (float)hull[0].x; *cy = (float)hull[0].y;
    }
    free(hull);
    free(pts);
    return 1;
}

void getOutBox(const u8 *gray, int w, int stride, int h, int thresh, float *center, float *angle, float *wh)
{
    outbox_of(gray, w, stride, h, thresh, &center[0], &center[1], angle, &wh[0], &wh[1]);
}

/* ---- morphology ----------------------------------------------------------------------------- */

/* One 3x3 pass: the minimum (erode) or maximum (expand) of each pixel's neighbourhood. */
static void morph3(u8 *img, int w, int stride, int h, int times, int takeMax)
{
    if (w <= 0 || h <= 0 || times <= 0) return;
    u8 *tmp = malloc((size_t)w * h);
    for (int t = 0; t < times; t++)
    {
        for (int y = 0; y < h; y++)
        {
            const u8 *r = img + (long)y * stride;
            u8 *d = tmp + (long)y * w;
            for (int x = 0; x < w; x++)
            {
                u8 v = r[x];
                if (x > 0 && (takeMax ? r[x - 1] > v : r[x - 1] < v)) v = r[x - 1];
                if (x + 1 < w && (takeMax ? r[x + 1] > v : r[x + 1] < v)) v = r[x + 1];
                d[x] = v;
            }
        }
        for (int y = 0; y < h; y++)
        {
            u8 *d = img + (long)y * stride;
            const u8 *a = tmp + (long)(y > 0 ? y - 1 : y) * w, *m = tmp + (long)y * w, *b = tmp + (long)(y + 1 < h ? y + 1 : y) * w;
            for (int x = 0; x < w; x++)
            {
                u8 v = m[x];
                if (takeMax ? a[x] > v : a[x] < v) v = a[x];
                if (takeMax ? b[x] > v : b[x] < v) v = b[x];
                d[x] = v;
            }
        }
    }
    free(tmp);
}

void erode(u8 *mono, int w, int stride, int h, int times) { morph3(mono, w, stride, h, times, 0); }

void expand(u8 *mono, int w, int stride, int h, int times) { morph3(mono, w, stride, h, times, 1); }

/*
 * Stand-in for the corner repair: convexSize passes clear foreground pixels with at most one
 * foreground 4-neighbour (spike tips), concaveSize passes fill background pixels with at least
 * three foreground 4-neighbours (notches). Right-angle corners are left as they are.
 */
void cutCornor(u8 *mono, int w, int stride, int h, int convexSize, int concaveSize)
{
    if (w <= 0 || h <= 0) return;
    u8 *snap = malloc((size_t)w * h);
    for (int pass = 0; pass < convexSize + concaveSize; pass++)
    {
        int convex = pass < convexSize;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                snap[(long)y * w + x] = mono[(long)y * stride + x] >= 128;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int fg = snap[(long)y * w + x];
                int nb = (x > 0 && snap[(long)y * w + x - 1]) + (x + 1 < w && snap[(long)y * w + x + 1])
                       + (y > 0 && snap[(long)(y - 1) * w + x]) + (y + 1 < h && snap[(long)(y + 1) * w + x]);
                if (convex && fg && nb <= 1) mono[(long)y * stride + x] = 0;
                if (!convex && !fg && nb >= 3) mono[(long)y * stride + x] = 255;
            }
    }
    free(snap);
}

/*
 * Clears non-black runs narrower than 5 pixels that lie between two other non-black runs of the
 * same row: a thin vertical stripe in the gap between two parts of the board. A stripe beside the
 * outermost part has nothing beyond it to compare with and stays.
 */
void removeVerLine(u8 *mono, int w, int stride, int h)
{
    for (int y = 0; y < h; y++)
    {
        u8 *r = mono + (long)y * stride;
        int prevEnd = -1; /* end of the last run that is not a stripe candidate */
        int x = 0;
        while (x < w)
        {
            while (x < w && r[x] == 0) x++;
            if (x >= w) break;
            int start = x;
            while (x < w && r[x] != 0) x++;
            int end = x; /* exclusive */
            if (end - start < 5 && prevEnd >= 0)
            {
                int more = 0;
                for (int k = end; k < w; k++)
                    if (r[k] != 0) { more = 1; break; }
                if (more)
                {
                    memset(r + start, 0, end - start);
                    continue;
                }
            }
            prevEnd = end;
        }
    }
}

/* ---- skew ----------------------------------------------------------------------------------- */

/*
 * Vertical shear of a band of DIB rows: column x of the band is read fLiftPix * x / nWidthSrc rows
 * higher (linear between rows), and written from row nStartRowDst of the destination down.
 * Where the source has no row (outside the band or the image), the fill colour 0 is written.
 */
void skewVerticalDIB(const u8 *src, int wSrc, int strideSrc, int hSrc, int startRowSrc, int rowNum, float liftPix,
    u8 *dst, int wDst, int strideDst, int hDst, int startRowDst, unsigned char useCuda)
{
    int w = wSrc < wDst ? wSrc : wDst;
    int bandEnd = startRowSrc + rowNum < hSrc ? startRowSrc + rowNum : hSrc;
    int bandStart = startRowSrc > 0 ? startRowSrc : 0;
    (void)useCuda;
    for (int yd = startRowDst < 0 ? 0 : startRowDst; yd < hDst; yd++)
    {
        u8 *d = dst + (long)yd * strideDst;
        int k = yd - startRowDst;
        for (int x = 0; x < w; x++)
        {
            float ys = startRowSrc + k - liftPix * x / (float)(wSrc > 0 ? wSrc : 1);
            int y0 = (int)floorf(ys);
            float f = ys - y0;
            int ok0 = k < rowNum && y0 >= bandStart && y0 < bandEnd;
            int ok1 = k < rowNum && y0 + 1 >= bandStart && y0 + 1 < bandEnd;
            for (int ch = 0; ch < 3; ch++)
            {
                float a = ok0 ? src[(long)y0 * strideSrc + x * 3 + ch] : 0;
                float b = ok1 ? src[(long)(y0 + 1) * strideSrc + x * 3 + ch] : a;
                if (!ok0) a = b;
                d[x * 3 + ch] = (ok0 || ok1) ? to_byte(a * (1 - f) + b * f) : 0;
            }
        }
    }
}

/* ---- matching stand-ins --------------------------------------------------------------------- */

/* Pearson correlation accumulator. */
typedef struct { double n, sa, sb, saa, sbb, sab; } corr_acc;

static void corr_add(corr_acc *c, double a, double b)
{
    c->n++; c->sa += a; c->sb += b; c->saa += a * a; c->sbb += b * b; c->sab += a * b;
}

static double corr_value(const corr_acc *c)
{
    if (c->n < 2) return 0;
    double va = c->saa - c->sa * c->sa / c->n, vb = c->sbb - c->sb * c->sb / c->n;
    if (va <= 1e-9 || vb <= 1e-9) return 0;
    return (c->sab - c->sa * c->sb / c->n) / sqrt(va * vb);
}

/* A score as the callers read it: 1 is kept for errors, so a match stays below it. */
static float as_score(double r)
{
    if (r < 0) return 0;
    if (r > 0.9999) return 0.9999f;
    return (float)r;
}

/*
 * Correlates the CAD box (cadCx, cadCy, cadW x cadH, cadAngle) with the sample box of the same
 * proportions (sCx, sCy, sW x sH, sAngle), both read bilinearly, on at most about 40000 points.
 */
static double box_corr(const u8 *cad, int wC, int sC, int hC, double cadCx, double cadCy, double cadW, double cadH, double cadAngle,
    const u8 *smp, int wS, int sS, int hS, double sCx, double sCy, double sW, double sH, double sAngle)
{
    if (cadW < 1 || cadH < 1 || sW < 1 || sH < 1) return 0;
    double cc = cos(DEG2RAD(cadAngle)), cs = sin(DEG2RAD(cadAngle));
    double sc = cos(DEG2RAD(sAngle)), ss = sin(DEG2RAD(sAngle));
    double step = sqrt(cadW * cadH / 40000.0);
    if (step < 1) step = 1;
    corr_acc acc = { 0 };
    for (double v = step / 2; v < cadH; v += step)
        for (double u = step / 2; u < cadW; u += step)
        {
            double du = u - cadW / 2, dv = v - cadH / 2;
            float a = sample_bilinear(cad, wC, sC, hC, 1, 0, (float)(cadCx + cc * du - cs * dv - 0.5), (float)(cadCy + cs * du + cc * dv - 0.5));
            double fu = du / cadW * sW, fv = dv / cadH * sH;
            float b = sample_bilinear(smp, wS, sS, hS, 1, 0, (float)(sCx + sc * fu - ss * fv - 0.5), (float)(sCy + ss * fu + sc * fv - 0.5));
            corr_add(&acc, a, b);
        }
    return corr_value(&acc);
}

/*
 * Stand-in for the coefficient match: the sample is reduced by nScaleSample, its box is found
 * (Otsu threshold), and the best correlation of that box with the thumbnail's box over the four
 * quarter turns is returned. Boxes whose sides differ by more than sizeDiffRatio give 0; bad
 * input gives 1, the error value the wrapper expects.
 */
float getMatchCoef(const u8 *sample, int wS, int sS, int hS, const u8 *cad, int wC, int sC, int hC, const int *roiCad,
    float angleCad, int scaleSample, int scaleCad, float sizeDiffRatio)
{
    if (!sample || !cad || wS < 1 || hS < 1 || wC < 1 || hC < 1 || !roiCad) return 1.0f;
    if (scaleSample < 1) scaleSample = 1;
    if (scaleCad < 1) scaleCad = 1;
    int f = scaleSample, w = wS / f, h = hS / f;
    if (w < 2 || h < 2) return 1.0f;
    u8 *small = malloc((size_t)w * h);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            long s = 0;
            for (int j = 0; j < f; j++)
                for (int i = 0; i < f; i++)
                    s += sample[(long)(y * f + j) * sS + x * f + i];
            small[(long)y * w + x] = (u8)(s / (f * f));
        }
    long hist[256];
    histogram(small, w, w, h, hist);
    float cx, cy, ang, bw, bh;
    double best = 0;
    if (outbox_of(small, w, w, h, otsu(hist), &cx, &cy, &ang, &bw, &bh))
    {
        double cw = roiCad[2] / (double)scaleCad, ch = roiCad[3] / (double)scaleCad;
        double ccx = (roiCad[0] + roiCad[2] / 2.0) / scaleCad, ccy = (roiCad[1] + roiCad[3] / 2.0) / scaleCad;
        double l1 = cw > ch ? cw : ch, s1 = cw > ch ? ch : cw, l2 = bw > bh ? bw : bh, s2 = bw > bh ? bh : bw;
        double diff = l1 > 0 && s1 > 0 ? fmax(fabs(l1 - l2) / l1, fabs(s1 - s2) / s1) : 1e9;
        if (diff <= sizeDiffRatio)
            for (int rot = 0; rot < 4; rot++)
            {
                double sw = rot % 2 ? bh : bw, sh = rot % 2 ? bw : bh;
                double r = box_corr(cad, wC, sC, hC, ccx, ccy, cw, ch, angleCad, small, w, w, h, cx, cy, sw, sh, ang + rot * 90.0);
                if (r > best) best = r;
            }
    }
    free(small);
    return as_score(best);
}

/*
 * Stand-in for the outbox tuning: correlates the sample box (pnROIRectangleSample, *pfAngleSample)
 * with the thumbnail box (pnROIRectangleCAD, fAngleCAD) and, when nPromotePrecise > 0, tries shifts
 * of up to nPromotePrecise pixels (at most 3) and writes the best box back. Bad input gives 1.
 */
float adjustOutBoxOfSample(const u8 *sample, int wS, int sS, int hS, int *roiSample, float *angleSample,
    const u8 *cad, int wC, int sC, int hC, const int *roiCad, float angleCad, int promotePrecise, int marginWidth, unsigned char useCuda)
{
    (void)marginWidth; (void)useCuda;
    if (!sample || !cad || !roiSample || !roiCad || !angleSample || roiSample[2] < 1 || roiSample[3] < 1 || roiCad[2] < 1 || roiCad[3] < 1)
        return 1.0f;
    int radius = clampi(promotePrecise, 0, 3), bestDx = 0, bestDy = 0;
    double best = -2;
    for (int dy = -radius; dy <= radius; dy++)
        for (int dx = -radius; dx <= radius; dx++)
        {
            double r = box_corr(cad, wC, sC, hC, roiCad[0] + roiCad[2] / 2.0, roiCad[1] + roiCad[3] / 2.0, roiCad[2], roiCad[3], angleCad,
                sample, wS, sS, hS, roiSample[0] + dx + roiSample[2] / 2.0, roiSample[1] + dy + roiSample[3] / 2.0,
                roiSample[2], roiSample[3], *angleSample);
            if (r > best) { best = r; bestDx = dx; bestDy = dy; }
        }
    roiSample[0] += bestDx;
    roiSample[1] += bestDy;
    return as_score(best);
}

float adjustOutBoxOfSampleOld(const u8 *sample, int wS, int sS, int hS, int *roiSample, float *angleSample,
    const u8 *cad, int wC, int sC, int hC, const int *roiCad, float angleCad, int promotePrecise, int marginWidth, unsigned char useCuda)
{
    return adjustOutBoxOfSample(sample, wS, sS, hS, roiSample, angleSample, cad, wC, sC, hC, roiCad, angleCad,
        promotePrecise, marginWidth, useCuda);
}

/* Normalised cross-correlation of the template at (px, py), reading every step-th pixel. */
static double ncc_at(const u8 *src, int sStride, const u8 *tpl, int tw, int tStride, int th, int px, int py, int step)
{
    corr_acc acc = { 0 };
    for (int j = 0; j < th; j += step)
        for (int i = 0; i < tw; i += step)
            corr_add(&acc, tpl[(long)j * tStride + i], src[(long)(py + j) * sStride + px + i]);
    return corr_value(&acc);
}

/*
 * Stand-in for the mark search: normalised cross-correlation of the template at every place it
 * fits (on a coarse pixel grid first, then on finer grids around the best place). pfPos gets the
 * centre of the best place; the score is returned (0 when the template does not fit).
 * pfGlobalMatch, when given, gets the share of template pixels that agree with the source there
 * after both are split at their own mean level.
 */
static float find_mark(const u8 *src, int wS, int sS, int hS, const u8 *tpl, int tw, int tS, int th, float *pos, float *globalMatch)
{
    if (pos) pos[0] = pos[1] = 0;
    if (globalMatch) *globalMatch = 0;
    if (!src || !tpl || tw < 1 || th < 1 || tw > wS || th > hS) return 0;
    int step = (tw < th ? tw : th) / 8;
    if (step < 1) step = 1;
    double best = -2;
    int bx = 0, by = 0;
    for (int y = 0; y <= hS - th; y += step)
        for (int x = 0; x <= wS - tw; x += step)
        {
            double r = ncc_at(src, sS, tpl, tw, tS, th, x, y, step);
            if (r > best) { best = r; bx = x; by = y; }
        }
    /* Finer grids around the best place, down to every pixel. */
    for (int k = step / 2; k >= 1; k /= 2)
    {
        int cx = bx, cy = by;
        best = -2;
        for (int y = cy - 2 * k; y <= cy + 2 * k; y++)
            for (int x = cx - 2 * k; x <= cx + 2 * k; x++)
            {
                if (x < 0 || y < 0 || x > wS - tw || y > hS - th) continue;
                double r = ncc_at(src, sS, tpl, tw, tS, th, x, y, k);
                if (r > best) { best = r; bx = x; by = y; }
            }
    }
    best = ncc_at(src, sS, tpl, tw, tS, th, bx, by, 1);
    if (pos) { pos[0] = bx + tw / 2.0f; pos[1] = by + th / 2.0f; }
    if (globalMatch)
    {
        double mt = 0, ms = 0;
        for (int j = 0; j < th; j++)
            for (int i = 0; i < tw; i++) { mt += tpl[(long)j * tS + i]; ms += src[(long)(by + j) * sS + bx + i]; }
        mt /= (double)tw * th; ms /= (double)tw * th;
        long agree = 0;
        for (int j = 0; j < th; j++)
            for (int i = 0; i < tw; i++)
                agree += (tpl[(long)j * tS + i] > mt) == (src[(long)(by + j) * sS + bx + i] > ms);
        *globalMatch = (float)agree / ((float)tw * th);
    }
    return best > 0 ? (float)best : 0;
}

float findMarkDetail(const u8 *src, int wS, int sS, int hS, const u8 *tpl, int tw, int tS, int th, float *pos, int acc, float *globalMatch)
{
    (void)acc;
    return find_mark(src, wS, sS, hS, tpl, tw, tS, th, pos, globalMatch);
}

/* The template's masked part was cleared to one level by clearSubGray, so it is scored as is. */
float findMarkDetailTemplateHaveMask(const u8 *src, int wS, int sS, int hS, const u8 *tpl, int tw, int tS, int th, float *pos, int acc)
{
    (void)acc;
    return find_mark(src, wS, sS, hS, tpl, tw, tS, th, pos, NULL);
}

/* ---- environment ---------------------------------------------------------------------------- */

/* No CUDA here: 0 tells the wrapper that the GPU environment could not be built. */
float PrebuildCudaEnv(void) { return 0.0f; }

/*
 * The licence check. This stand-in has no licence to check against and refuses always, whatever
 * the input, file or date: it says so on stderr and ends the process, as a failed check does.
 */
void Validate(void)
{
    fprintf(stderr, "Utility.dll stand-in: licence check refused; this program cannot run here.\n");
    fflush(stderr);
    _Exit(3);
}
