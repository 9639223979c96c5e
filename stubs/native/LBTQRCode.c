/*
 * Stand-in for the native LBTQRCode.dll QR code scanner, which is not part of this code.
 * Only the entry points 024 SuperQRCode's Caller calls are here: buildEnv, scan and scanExt.
 * Built by the build into libLBTQRCode.so beside each program (see Directory.Build.targets).
 *
 * Decoding QR codes is not rebuilt; this is a plain stand-in that computes its answer from the
 * input. It finds upright code-like blocks: the image is split at its Otsu level, the module size
 * is the most common length of dark runs along the rows, dark pixels closer than two modules are
 * one block, and a block counts as a code when it is roughly square, at least 15 modules wide and
 * neither almost empty nor almost full. For each code it writes
 * <Result><Text>NxN:HASH</Text><Position>x,y;x,y;x,y;x,y</Position></Result>, where N is the code
 * width in modules, HASH the FNV-1a hash of its sampled module grid (the stand-in reads no
 * content), and the four corners run clockwise from the top left. nTryDeg (rotations to try) is
 * not used: only upright codes are found.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "otsu.h"

typedef unsigned char u8;

typedef struct { int x0, y0, x1, y1, parent; long dark; } blob;

static int root(blob *b, int i) { while (b[i].parent != i) i = b[i].parent = b[b[i].parent].parent; return i; }

/* The most common length of dark runs along the rows (1 to 64), 0 when nothing is dark. */
static int module_size(const u8 *g, int w, int stride, int h, int level)
{
    long count[65] = { 0 };
    for (int y = 0; y < h; y++)
    {
        int run = 0;
        for (int x = 0; x <= w; x++)
        {
            if (x < w && g[(long)y * stride + x] <= level) { run++; continue; }
            if (run > 0) count[run > 64 ? 64 : run]++;
            run = 0;
        }
    }
    int best = 0;
    for (int i = 1; i < 64; i++)
        if (count[i] > count[best]) best = i;
    return best;
}

static int find_codes(const u8 *g, int w, int stride, int h, char *buff, int len)
{
    if (!g || w < 1 || h < 1 || !buff || len < 1) return 0;
    buff[0] = 0;
    int level = otsu_level(g, stride, 0, 0, w, h), m = module_size(g, w, stride, h, level);
    if (m < 1) return 0;

    /* 8-connected dark blobs. */
    int *label = malloc(sizeof(int) * (size_t)w * h), *stack = malloc(sizeof(int) * (size_t)w * h);
    int cap = 256, nb = 0;
    blob *b = malloc(sizeof(blob) * cap);
    for (long i = 0; i < (long)w * h; i++) label[i] = -1;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            long i = (long)y * w + x;
            if (label[i] >= 0 || g[(long)y * stride + x] > level) continue;
            if (nb == cap) { cap *= 2; b = realloc(b, sizeof(blob) * cap); }
            b[nb] = (blob){ x, y, x, y, nb, 0 };
            long top = 0;
            stack[top++] = (int)i;
            label[i] = nb;
            while (top > 0)
            {
                int p = stack[--top], px = p % w, py = p / w;
                b[nb].dark++;
                if (px < b[nb].x0) b[nb].x0 = px;
                if (px > b[nb].x1) b[nb].x1 = px;
                if (py < b[nb].y0) b[nb].y0 = py;
                if (py > b[nb].y1) b[nb].y1 = py;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int xx = px + dx, yy = py + dy;
                        if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
                        long q = (long)yy * w + xx;
                        if (label[q] < 0 && g[(long)yy * stride + xx] <= level) { label[q] = nb; stack[top++] = (int)q; }
                    }
            }
            nb++;
        }
    free(stack);
    free(label);

    /* Blobs closer than two modules belong to one block (a code's quiet zone is four). */
    int gap = 2 * m, changed = 1;
    while (changed && nb <= 5000)
    {
        changed = 0;
        for (int a = 0; a < nb; a++)
        {
            if (root(b, a) != a) continue;
            for (int c = a + 1; c < nb; c++)
            {
                if (root(b, c) != c) continue;
                int gx = b[a].x0 > b[c].x1 ? b[a].x0 - b[c].x1 : (b[c].x0 > b[a].x1 ? b[c].x0 - b[a].x1 : 0);
                int gy = b[a].y0 > b[c].y1 ? b[a].y0 - b[c].y1 : (b[c].y0 > b[a].y1 ? b[c].y0 - b[a].y1 : 0);
                if (gx > gap || gy > gap) continue;
                b[c].parent = a;
                b[a].dark += b[c].dark;
                if (b[c].x0 < b[a].x0) b[a].x0 = b[c].x0;
                if (b[c].y0 < b[a].y0) b[a].y0 = b[c].y0;
                if (b[c].x1 > b[a].x1) b[a].x1 = b[c].x1;
                if (b[c].y1 > b[a].y1) b[a].y1 = b[c].y1;
                changed = 1;
            }
        }
    }

    int found = 0, used = 0;
    for (int a = 0; a < nb; a++)
    {
        if (root(b, a) != a) continue;
        int bw = b[a].x1 - b[a].x0 + 1, bh = b[a].y1 - b[a].y0 + 1;
        double fill = (double)b[a].dark / ((double)bw * bh);
        if (bw < 15 * m || bh < 15 * m || bw > bh * 3 / 2 || bh > bw * 3 / 2 || fill < 0.2 || fill > 0.8) continue;
        int n = (bw + m / 2) / m;
        unsigned int hash = 2166136261u;
        for (int j = 0; j < n; j++)
            for (int i = 0; i < n; i++)
            {
                int x = b[a].x0 + (int)((i + 0.5) * bw / n), y = b[a].y0 + (int)((j + 0.5) * bh / n);
                hash = (hash ^ (g[(long)y * stride + x] <= level)) * 16777619u;
            }
        char item[256];
        int k = snprintf(item, sizeof item,
            "<Result><Text>%dx%d:%08X</Text><Position>%d,%d;%d,%d;%d,%d;%d,%d</Position></Result>",
            n, n, hash, b[a].x0, b[a].y0, b[a].x1 + 1, b[a].y0, b[a].x1 + 1, b[a].y1 + 1, b[a].x0, b[a].y1 + 1);
        if (used + k >= len) break;
        memcpy(buff + used, item, k + 1);
        used += k;
        found++;
    }
    free(b);
    return found;
}

void buildEnv(void) { }

unsigned char scan(const u8 *gray, int w, int stride, int h, char *buff, int len)
{
    return find_codes(gray, w, stride, h, buff, len) > 0;
}

unsigned char scanExt(const u8 *gray, int w, int stride, int h, int tryDeg, char *buff, int len)
{
    (void)tryDeg;
    return find_codes(gray, w, stride, h, buff, len) > 0;
}
