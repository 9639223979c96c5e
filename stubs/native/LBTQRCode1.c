/*
 * Stand-in for the native LBTQRCode1.dll QR code locator, which is not part of this code.
 * Only the entry points 024 SuperQRCode's Caller calls are here: FastBlurGray8 and
 * scanPreciseWithROIs.
 * Built by the build into libLBTQRCode1.so beside each program (see Directory.Build.targets).
 *
 * FastBlurGray8 is a real box blur. scanPreciseWithROIs is a plain stand-in that computes its
 * answer from the input (the precise locator is not rebuilt): in each ROI (4 ints: left, top,
 * width, height) the dark pixels (Otsu level of the ROI) give the code's box; its centre is the
 * pixel position, the dot interval is the most common length of dark runs along the rows and
 * columns (in pixels), and the physical position is the pixel position in dot intervals, as the
 * stand-in reads no position from the code. ROIs with nothing dark give no record; records are
 * written in ROI order, five floats each, and their number is returned.
 */
#include <stdlib.h>
#include <string.h>
#include "otsu.h"

typedef unsigned char u8;

/* Box blur of the given radius in place, rows then columns. */
void FastBlurGray8(u8 *gray, int w, int stride, int h, int radius)
{
    if (!gray || w < 1 || h < 1 || radius < 1) return;
    int n = w > h ? w : h;
    int *line = malloc(sizeof(int) * n);
    for (int pass = 0; pass < 2; pass++)
    {
        int count = pass == 0 ? h : w, length = pass == 0 ? w : h;
        long step = pass == 0 ? 1 : stride, next = pass == 0 ? stride : 1;
        for (int l = 0; l < count; l++)
        {
            u8 *p = gray + l * next;
            for (int i = 0; i < length; i++) line[i] = p[i * step];
            long sum = 0;
            int lo = 0, hi = -1;
            for (int i = 0; i < length; i++)
            {
                int a = i - radius < 0 ? 0 : i - radius, b = i + radius >= length ? length - 1 : i + radius;
                while (hi < b) sum += line[++hi];
                while (lo < a) sum -= line[lo++];
                p[i * step] = (u8)(sum / (hi - lo + 1));
            }
        }
    }
    free(line);
}

int scanPreciseWithROIs(const u8 *gray, int w, int stride, int h, const int *rois, float *result, int roiNum)
{
    if (!gray || !rois || !result) return 0;
    int got = 0;
    for (int r = 0; r < roiNum; r++)
    {
        int x0 = rois[r * 4], y0 = rois[r * 4 + 1], x1 = x0 + rois[r * 4 + 2], y1 = y0 + rois[r * 4 + 3];
        if (x0 < 0) x0 = 0;
        if (y0 < 0) y0 = 0;
        if (x1 > w) x1 = w;
        if (y1 > h) y1 = h;
        if (x1 <= x0 || y1 <= y0) continue;
        int level = otsu_level(gray, stride, x0, y0, x1 - x0, y1 - y0);
        int bx0 = x1, by0 = y1, bx1 = -1, by1 = -1;
        long runs[65] = { 0 };
        for (int y = y0; y < y1; y++)
        {
            int run = 0;
            for (int x = x0; x <= x1; x++)
            {
                if (x < x1 && gray[(long)y * stride + x] <= level)
                {
                    run++;
                    if (x < bx0) bx0 = x;
                    if (x > bx1) bx1 = x;
                    if (y < by0) by0 = y;
                    if (y > by1) by1 = y;
                    continue;
                }
                if (run > 0) runs[run > 64 ? 64 : run]++;
                run = 0;
            }
        }
        for (int x = x0; x < x1; x++)
        {
            int run = 0;
            for (int y = y0; y <= y1; y++)
            {
                if (y < y1 && gray[(long)y * stride + x] <= level) { run++; continue; }
                if (run > 0) runs[run > 64 ? 64 : run]++;
                run = 0;
            }
        }
        if (bx1 < 0) continue;
        int dot = 1;
        for (int i = 2; i < 64; i++)
            if (runs[i] > runs[dot]) dot = i;
        float cx = (bx0 + bx1 + 1) / 2.0f, cy = (by0 + by1 + 1) / 2.0f;
        float *o = result + got * 5;
        o[0] = cx;
        o[1] = cy;
        o[2] = cx / dot;
        o[3] = cy / dot;
        o[4] = (float)dot;
        got++;
    }
    return got;
}
