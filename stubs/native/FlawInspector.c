/*
 * Stand-in for the native FlawInspector.dll flaw-finding library, which is not part of this code.
 * Only the entry points that 001 FlawInspector's Algorithm calls are here: getBuildTime,
 * findSuspectedFlaws, inspect, PrebuildCudaEnv, getSubGrayNearest, getMaskGray and skewDIB.
 * Built by the build into libFlawInspector.so beside each program (see Directory.Build.targets).
 *
 * The real search and inspection are proprietary; this is a plain stand-in that computes its
 * answer from the input. Gray images are split at 128 (copper at or above it).
 * - findSuspectedFlaws places the binarised sample in the CAD block where most pixels agree
 *   (within the search range around the middle), then reports each group of pixels where the
 *   two differ (inside the masks) as one suspected flaw: position in the CAD block and in the
 *   sample, reliability (how densely the group fills its box) and the object it belongs to (0:
 *   unknown; the stand-in tells no objects apart, and 009 reads the value as an ObjectType).
 * - inspect looks again at each suspected flaw's neighbourhood: extra copper is a residue (残铜)
 *   when it touches no CAD copper and a bump (铜面凸铜) when it does; missing copper is a pinhole
 *   (线路针孔) when sample copper surrounds it and a gap (铜面缺口) when not. The flaw value is its
 *   area in pixels; bumps and gaps smaller than Line_ConvexPix / Line_ConcavePix (params 2 and 3)
 *   are dropped, and so is a flaw within nIgnoreRadius of a reported flaw of the same type.
 * - getSubGrayNearest, getMaskGray and skewDIB do their image work for real; there is no CUDA.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char u8;

#define DEG2RAD(a) ((a) * 3.14159265358979323846 / 180.0)

static int clampi(int v, int lo, int hi) { return v < lo ? lo : (v > hi ? hi : v); }

const char *getBuildTime(void) { return "FlawInspector stand-in, built " __DATE__ " " __TIME__; }

/* No CUDA here. */
float PrebuildCudaEnv(void) { return 0.0f; }

/* Block pixel (i, j) is read from the image at centre + R(angle) * (i - (w-1)/2, j - (h-1)/2). */
void getSubGrayNearest(const u8 *gray, int w, int stride, int h, u8 *sub, int wSub, int strideSub, int hSub,
    float cx, float cy, float angle)
{
    double c = cos(DEG2RAD(angle)), s = sin(DEG2RAD(angle));
    for (int j = 0; j < hSub; j++)
        for (int i = 0; i < wSub; i++)
        {
            double dx = i - (wSub - 1) / 2.0, dy = j - (hSub - 1) / 2.0;
            int x = (int)floor(cx + c * dx - s * dy + 0.5), y = (int)floor(cy + s * dx + c * dy + 0.5);
            sub[(long)j * strideSub + i] = (x >= 0 && x < w && y >= 0 && y < h) ? gray[(long)y * stride + x] : 0;
        }
}

/* Even-odd fill of the polygons (already in block coordinates) into map with value v. */
static void fill_polys(u8 *map, int w, int h, const double *xs, const double *ys, const int *counts, int num, u8 v)
{
    double *cross = malloc(sizeof(double) * 64);
    int cap = 64, base = 0;
    for (int p = 0; p < num; p++)
    {
        int n = counts[p];
        if (n > cap) { cap = n; cross = realloc(cross, sizeof(double) * cap); }
        for (int y = 0; y < h; y++)
        {
            double py = y;
            int k = 0;
            for (int e = 0; e < n; e++)
            {
                double x0 = xs[base + e], y0 = ys[base + e];
                double x1 = xs[base + (e + 1) % n], y1 = ys[base + (e + 1) % n];
                if ((y0 <= py && y1 > py) || (y1 <= py && y0 > py))
                    cross[k++] = x0 + (py - y0) / (y1 - y0) * (x1 - x0);
            }
            for (int a = 1; a < k; a++)
                for (int b = a; b > 0 && cross[b - 1] > cross[b]; b--) { double t = cross[b]; cross[b] = cross[b - 1]; cross[b - 1] = t; }
            for (int a = 0; a + 1 < k; a += 2)
            {
                int x0 = clampi((int)ceil(cross[a]), 0, w), x1 = clampi((int)ceil(cross[a + 1]), 0, w);
                if (x1 > x0) memset(map + (long)y * w + x0, v, x1 - x0);
            }
        }
        base += n;
    }
    free(cross);
}

static void to_block(const int *verts, int total, double cx, double cy, double angle, int w, int h, double *xs, double *ys)
{
    double c = cos(DEG2RAD(angle)), s = sin(DEG2RAD(angle));
    for (int i = 0; i < total; i++)
    {
        double gx = verts[i * 2] - cx, gy = verts[i * 2 + 1] - cy;
        xs[i] = c * gx + s * gy + (w - 1) / 2.0;
        ys[i] = -s * gx + c * gy + (h - 1) / 2.0;
    }
}

/*
 * The mask block (centre, angle, as in getSubGrayNearest) keeps its value inside the check
 * polygons (all of it when there are none) and becomes 0 outside them and inside the mask
 * polygons. Polygons are in image coordinates.
 */
void getMaskGray(int width, int height, const int *checkVerts, const int *checkCounts, int checkNum,
    const int *maskVerts, const int *maskCounts, int maskNum, u8 *mask, int w, int stride, int h,
    float cx, float cy, float angle)
{
    (void)width; (void)height;
    if (w <= 0 || h <= 0) return;
    u8 *map = malloc((size_t)w * h);
    int total = 0;
    for (int i = 0; i < checkNum; i++) total += checkCounts[i];
    for (int i = 0; i < maskNum; i++) total += maskCounts[i];
    double *xs = malloc(sizeof(double) * (total + 1)), *ys = malloc(sizeof(double) * (total + 1));
    int checkTotal = 0;
    for (int i = 0; i < checkNum; i++) checkTotal += checkCounts[i];
    memset(map, checkNum > 0 ? 0 : 1, (size_t)w * h);
    if (checkNum > 0)
    {
        to_block(checkVerts, checkTotal, cx, cy, angle, w, h, xs, ys);
        fill_polys(map, w, h, xs, ys, checkCounts, checkNum, 1);
    }
    if (maskNum > 0)
    {
        to_block(maskVerts, total - checkTotal, cx, cy, angle, w, h, xs, ys);
        fill_polys(map, w, h, xs, ys, maskCounts, maskNum, 0);
    }
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            if (!map[(long)y * w + x]) mask[(long)y * stride + x] = 0;
    free(xs); free(ys); free(map);
}

/*
 * Vertical shear in place (BGR, 3 bytes a pixel): column x is read from
 * y - nSkewLift * x / nWidth + max(0, nSkewLift), so that the rows lost to the shear are always at
 * the bottom; they are filled with 0.
 */
void skewDIB(u8 *dib, int w, int stride, int h, int skewLift, unsigned char useCuda)
{
    (void)useCuda;
    if (w <= 0 || h <= 0 || skewLift == 0) return;
    u8 *col = malloc((size_t)h * 3);
    for (int x = 0; x < w; x++)
    {
        int shift = (int)floor(-(double)skewLift * x / w + (skewLift > 0 ? skewLift : 0) + 0.5);
        for (int y = 0; y < h; y++)
            memcpy(col + y * 3, dib + (long)y * stride + x * 3, 3);
        for (int y = 0; y < h; y++)
        {
            int ys = y + shift;
            if (ys >= 0 && ys < h) memcpy(dib + (long)y * stride + x * 3, col + ys * 3, 3);
            else memset(dib + (long)y * stride + x * 3, 0, 3);
        }
    }
    free(col);
}

/* ---- suspected flaws ------------------------------------------------------------------------ */

typedef struct
{
    int type;              /* 1 extra copper, 2 missing copper */
    long area;
    double sx, sy;         /* sums of x, y */
    int x0, y0, x1, y1;    /* box, inclusive */
    int parent;
} group;

static int find_root(group *g, int i) { while (g[i].parent != i) i = g[i].parent = g[g[i].parent].parent; return i; }

/* Share of the counted pixels where sample and CAD agree with the sample at (px, py). */
static double agreement(const u8 *cad, int sC, const u8 *smp, int sS, int wS, int hS, const u8 *smask, int px, int py, int step)
{
    long agree = 0, n = 0;
    for (int y = 0; y < hS; y += step)
        for (int x = 0; x < wS; x += step)
        {
            if (smask && smask[(long)y * sS + x] < 128) continue;
            n++;
            agree += (smp[(long)y * sS + x] >= 128) == (cad[(long)(py + y) * sC + px + x] >= 128);
        }
    return n > 0 ? (double)agree / n : 0;
}

/* A higher agreement wins; on a tie the place nearer the middle. */
static int better(double a, double best, int dx, int dy, int bdx, int bdy)
{
    if (a > best + 1e-12) return 1;
    return a > best - 1e-12 && dx * dx + dy * dy < bdx * bdx + bdy * bdy;
}

int findSuspectedFlaws(const u8 *cad, const u8 *cadMask, int wC, int sC, int hC,
    const u8 *smp, const u8 *smpMask, int wS, int sS, int hS,
    int searchRange, int margin, float minMatch, int *posInCad, float *repositionMatch,
    int mergeRadius, int sameTypeIgnoreRadius, int maskExpandTimes, unsigned char enableSelectedMask,
    int *buff, int len, int *subOffset, unsigned char noSearchAcc)
{
    (void)margin;
    if (!cad || !smp || wS < 1 || hS < 1 || wC < wS || hC < hS) return 0;
    const u8 *smask = enableSelectedMask ? smpMask : NULL;
    int cx = (wC - wS) / 2, cy = (hC - hS) / 2, r = searchRange > 0 ? searchRange : 0;
    int xMin = clampi(cx - r, 0, wC - wS), xMax = clampi(cx + r, 0, wC - wS);
    int yMin = clampi(cy - r, 0, hC - hS), yMax = clampi(cy + r, 0, hC - hS);

    /* Every place, scored on every step-th pixel first. */
    int step = (wS < hS ? wS : hS) / 64;
    if (step < 1) step = 1;
    int bx = cx, by = cy;
    double best = -1;
    for (int py = yMin; py <= yMax; py++)
        for (int px = xMin; px <= xMax; px++)
        {
            double a = agreement(cad, sC, smp, sS, wS, hS, smask, px, py, step);
            if (better(a, best, px - cx, py - cy, bx - cx, by - cy)) { best = a; bx = px; by = py; }
        }
    /* Finer pixel grids around the best place, down to every pixel. */
    for (int k = step / 2; k >= 1 && !noSearchAcc; k /= 2)
    {
        int fx = bx, fy = by;
        best = -1;
        for (int py = fy - 2 * k; py <= fy + 2 * k; py++)
            for (int px = fx - 2 * k; px <= fx + 2 * k; px++)
            {
                if (px < xMin || px > xMax || py < yMin || py > yMax) continue;
                double a = agreement(cad, sC, smp, sS, wS, hS, smask, px, py, k);
                if (better(a, best, px - cx, py - cy, bx - cx, by - cy)) { best = a; bx = px; by = py; }
            }
    }
    best = agreement(cad, sC, smp, sS, wS, hS, smask, bx, by, 1);
    if (best < minMatch)
    {
        /* No trustworthy place: keep the middle. */
        bx = cx; by = cy;
        best = agreement(cad, sC, smp, sS, wS, hS, smask, bx, by, 1);
    }
    posInCad[0] = bx;
    posInCad[1] = by;
    *repositionMatch = (float)best;
    if (subOffset) { subOffset[0] = bx - cx; subOffset[1] = by - cy; }

    /* Valid pixels: CAD mask (shrunk maskExpandTimes times) and, when enabled, the sample mask. */
    u8 *valid = malloc((size_t)wC * hC);
    for (int y = 0; y < hC; y++)
        for (int x = 0; x < wC; x++)
            valid[(long)y * wC + x] = cadMask ? cadMask[(long)y * sC + x] >= 128 : 1;
    for (int t = 0; t < maskExpandTimes; t++)
    {
        u8 *prev = malloc((size_t)wC * hC);
        memcpy(prev, valid, (size_t)wC * hC);
        for (int y = 0; y < hC; y++)
            for (int x = 0; x < wC; x++)
                if (prev[(long)y * wC + x])
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xx = x + dx, yy = y + dy;
                            if (xx >= 0 && xx < wC && yy >= 0 && yy < hC && !prev[(long)yy * wC + xx]) valid[(long)y * wC + x] = 0;
                        }
        free(prev);
    }

    /* Difference map in sample coordinates: 1 extra copper, 2 missing copper. */
    u8 *diff = calloc((size_t)wS * hS, 1);
    for (int y = 0; y < hS; y++)
        for (int x = 0; x < wS; x++)
        {
            if (!valid[(long)(by + y) * wC + bx + x]) continue;
            if (smask && smask[(long)y * sS + x] < 128) continue;
            int s = smp[(long)y * sS + x] >= 128, c = cad[(long)(by + y) * sC + bx + x] >= 128;
            if (s != c) diff[(long)y * wS + x] = s ? 1 : 2;
        }
    free(valid);

    /* 8-connected groups of one type. */
    int cap = 256, ng = 0;
    group *g = malloc(sizeof(group) * cap);
    int *stack = malloc(sizeof(int) * (size_t)wS * hS);
    for (long i = 0; i < (long)wS * hS; i++)
    {
        if (diff[i] == 0 || diff[i] > 2) continue;
        int type = diff[i];
        if (ng == cap) { cap *= 2; g = realloc(g, sizeof(group) * cap); }
        group *cur = &g[ng];
        *cur = (group){ type, 0, 0, 0, wS, hS, -1, -1, ng };
        long top = 0;
        stack[top++] = (int)i;
        diff[i] = 3;
        while (top > 0)
        {
            int p = stack[--top], x = p % wS, y = p / wS;
            cur->area++; cur->sx += x; cur->sy += y;
            if (x < cur->x0) cur->x0 = x;
            if (y < cur->y0) cur->y0 = y;
            if (x > cur->x1) cur->x1 = x;
            if (y > cur->y1) cur->y1 = y;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                {
                    int xx = x + dx, yy = y + dy;
                    if (xx < 0 || yy < 0 || xx >= wS || yy >= hS) continue;
                    long q = (long)yy * wS + xx;
                    if (diff[q] == type) { diff[q] = 3; stack[top++] = (int)q; }
                }
        }
        ng++;
    }
    free(stack);
    free(diff);

    /* Groups of one type whose boxes come within mergeRadius of each other are one flaw. */
    if (mergeRadius > 0 && ng <= 20000)
        for (int a = 0; a < ng; a++)
            for (int b = a + 1; b < ng; b++)
            {
                if (g[a].type != g[b].type) continue;
                int gapX = g[a].x0 > g[b].x1 ? g[a].x0 - g[b].x1 : (g[b].x0 > g[a].x1 ? g[b].x0 - g[a].x1 : 0);
                int gapY = g[a].y0 > g[b].y1 ? g[a].y0 - g[b].y1 : (g[b].y0 > g[a].y1 ? g[b].y0 - g[a].y1 : 0);
                if (gapX > mergeRadius || gapY > mergeRadius) continue;
                int ra = find_root(g, a), rb = find_root(g, b);
                if (ra == rb) continue;
                g[rb].parent = ra;
                g[ra].area += g[rb].area; g[ra].sx += g[rb].sx; g[ra].sy += g[rb].sy;
                if (g[rb].x0 < g[ra].x0) g[ra].x0 = g[rb].x0;
                if (g[rb].y0 < g[ra].y0) g[ra].y0 = g[rb].y0;
                if (g[rb].x1 > g[ra].x1) g[ra].x1 = g[rb].x1;
                if (g[rb].y1 > g[ra].y1) g[ra].y1 = g[rb].y1;
            }

    /* Roots, largest first; single stray pixels are edge noise. */
    int *order = malloc(sizeof(int) * (ng + 1)), no = 0;
    for (int a = 0; a < ng; a++)
        if (find_root(g, a) == a && g[a].area >= 2) order[no++] = a;
    for (int a = 1; a < no; a++)
        for (int b = a; b > 0 && g[order[b - 1]].area < g[order[b]].area; b--) { int t = order[b]; order[b] = order[b - 1]; order[b - 1] = t; }

    int maxOut = len / 6, out = 0;
    for (int k = 0; k < no && out < maxOut; k++)
    {
        group *q = &g[order[k]];
        int fx = (int)floor(q->sx / q->area + 0.5), fy = (int)floor(q->sy / q->area + 0.5);
        int near = 0;
        for (int m = 0; m < k && sameTypeIgnoreRadius > 0; m++)
        {
            group *o = &g[order[m]];
            double ox = o->sx / o->area, oy = o->sy / o->area;
            if (o->type == q->type && hypot(ox - fx, oy - fy) <= sameTypeIgnoreRadius) { near = 1; break; }
        }
        if (near) continue;
        long boxArea = (long)(q->x1 - q->x0 + 1) * (q->y1 - q->y0 + 1);
        int *o = buff + out * 6;
        o[0] = bx + fx;
        o[1] = by + fy;
        o[2] = fx;
        o[3] = fy;
        o[4] = (int)(100 * q->area / (boxArea > 0 ? boxArea : 1));
        o[5] = 0;
        out++;
    }
    free(order);
    free(g);
    return out;
}

/* ---- inspection ----------------------------------------------------------------------------- */

enum { TYPE_PINHOLE = 3, TYPE_RESIDUE = 5, TYPE_GAP = 18, TYPE_BUMP = 19 };

int inspect(const u8 *cad, const u8 *cadMask, int wC, int sC, int hC, const u8 *smp, int wS, int sS, int hS,
    int posX, int posY, const float *params, int paramLen, const float *suspected, int flawNum,
    int ignoreRadius, int maxLineWidth, int *buff, int len, const int *subOffset, unsigned char disableBrokenShortAtHole,
    const float *lineExt, int lineExtLen, const int *cadBlockPos, const int *drillInfo, int drillNum, int drillDetect,
    const int *extendParams, int version)
{
    (void)subOffset; (void)disableBrokenShortAtHole; (void)lineExt; (void)lineExtLen; (void)cadBlockPos;
    (void)drillInfo; (void)drillNum; (void)drillDetect; (void)extendParams; (void)version;
    if (!cad || !smp || !suspected) return 0;
    float minBump = paramLen > 2 ? params[2] : 0, minGap = paramLen > 3 ? params[3] : 0;
    int r = clampi(maxLineWidth, 3, 32), maxOut = len / 7, out = 0;
    for (int k = 0; k < flawNum && out < maxOut; k++)
    {
        int fx = (int)suspected[k * 5 + 2], fy = (int)suspected[k * 5 + 3], belong = (int)suspected[k * 5 + 4];
        long extra = 0, missing = 0;
        double ex = 0, ey = 0, mx = 0, my = 0;
        int touchesCad = 0, open = 0;
        for (int y = fy - r; y <= fy + r; y++)
            for (int x = fx - r; x <= fx + r; x++)
            {
                int cxp = posX + x, cyp = posY + y;
                if (x < 0 || y < 0 || x >= wS || y >= hS || cxp < 0 || cyp < 0 || cxp >= wC || cyp >= hC) continue;
                if (cadMask && cadMask[(long)cyp * sC + cxp] < 128) continue;
                int s = smp[(long)y * sS + x] >= 128, c = cad[(long)cyp * sC + cxp] >= 128;
                if (s == c) continue;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int xx = x + dx, yy = y + dy;
                        if (xx < 0 || yy < 0 || xx >= wS || yy >= hS || posX + xx >= wC || posY + yy >= hC || posX + xx < 0 || posY + yy < 0)
                        { if (!s) open = 1; continue; }
                        int s2 = smp[(long)yy * sS + xx] >= 128, c2 = cad[(long)(posY + yy) * sC + posX + xx] >= 128;
                        if (s && c2) touchesCad = 1;
                        if (!s && !s2 && !c2) open = 1; /* missing copper that reaches base */
                    }
                if (s) { extra++; ex += x; ey += y; }
                else { missing++; mx += x; my += y; }
            }
        if (extra == 0 && missing == 0) continue;
        int type;
        long area;
        double px, py;
        if (extra >= missing)
        {
            type = touchesCad ? TYPE_BUMP : TYPE_RESIDUE;
            area = extra; px = ex / extra; py = ey / extra;
            if (type == TYPE_BUMP && area < minBump) continue;
        }
        else
        {
            type = open ? TYPE_GAP : TYPE_PINHOLE;
            area = missing; px = mx / missing; py = my / missing;
            if (type == TYPE_GAP && area < minGap) continue;
        }
        int ix = (int)floor(px + 0.5), iy = (int)floor(py + 0.5), near = 0;
        for (int m = 0; m < out && ignoreRadius > 0; m++)
        {
            int *o = buff + m * 7;
            if (o[0] == type && hypot(o[4] - ix, o[5] - iy) <= ignoreRadius) { near = 1; break; }
        }
        if (near) continue;
        int *o = buff + out * 7;
        o[0] = type;
        o[1] = (int)(area * 100);
        o[2] = posX + ix;
        o[3] = posY + iy;
        o[4] = ix;
        o[5] = iy;
        o[6] = belong;
        out++;
    }
    return out;
}
