/*
 * Otsu's threshold of a rectangle of an 8-bit gray image, shared by the QR-code stand-ins
 * (LBTQRCode.c, LBTQRCode1.c).
 */
#ifndef OTSU_H
#define OTSU_H

static int otsu_level(const unsigned char *g, int stride, int x0, int y0, int w, int h)
{
    double hist[256] = { 0 }, total = 0, sum = 0, wB = 0, sumB = 0, best = -1;
    int t = 127;
    for (int y = y0; y < y0 + h; y++)
        for (int x = x0; x < x0 + w; x++) hist[g[(long)y * stride + x]]++;
    for (int i = 0; i < 256; i++) { total += hist[i]; sum += i * hist[i]; }
    for (int i = 0; i < 256; i++)
    {
        wB += hist[i];
        if (wB == 0) continue;
        double wF = total - wB;
        if (wF == 0) break;
        sumB += i * hist[i];
        double d = sumB / wB - (sum - sumB) / wF, between = wB * wF * d * d;
        if (between > best) { best = between; t = i; }
    }
    return t;
}

#endif
