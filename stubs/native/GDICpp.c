/*
 * Stand-in for the native GDICpp.dll drawing library, which is not part of this code.
 * Only the entry point the programs call is here: mergePoints.
 * Built by the build into libGDICpp.so beside each program (see Directory.Build.targets).
 */
#include <math.h>

/*
 * Merges runs of consecutive points that lie nearer than mergeDistance to the run's first point
 * into one point, their mean. The points are x,y pairs in pfVerts2f; the merged points are written
 * back in place from the start and *pnVertNum becomes their count.
 */
void mergePoints(float *pfVerts2f, int *pnVertNum, float fMergeDistance)
{
    int count = *pnVertNum, outCount = 0, i = 0;
    while (i < count)
    {
        float x0 = pfVerts2f[i * 2], y0 = pfVerts2f[i * 2 + 1];
        float sumX = x0, sumY = y0;
        int n = 1;
        while (i + n < count)
        {
            float dx = pfVerts2f[(i + n) * 2] - x0, dy = pfVerts2f[(i + n) * 2 + 1] - y0;
            if (sqrtf(dx * dx + dy * dy) >= fMergeDistance)
                break;
            sumX += pfVerts2f[(i + n) * 2];
            sumY += pfVerts2f[(i + n) * 2 + 1];
            n++;
        }
        pfVerts2f[outCount * 2] = sumX / n;
        pfVerts2f[outCount * 2 + 1] = sumY / n;
        outCount++;
        i += n;
    }
    *pnVertNum = outCount;
}
