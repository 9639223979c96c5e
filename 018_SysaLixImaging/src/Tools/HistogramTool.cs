/*
 * Counts gray levels of 8-bit and 16-bit unsigned gray images, and uses the 16-bit counts to pick
 * contrast-stretch limits and apply them in place. GetHistogramGray16 is the shared counting step.
 * The two level finders build a cut histogram with it and walk its cumulative count from the
 * bottom or from the top. The levels they return can be passed as bottomCut and topCut to
 * FitHistogramGray16, which rewrites every pixel of the image. The fit methods read lines as
 * ushort without checking the pixel format.
 */
using System;
using System.Buffers;
using System.Linq;

namespace SysaLix.Imaging.Tools
{
    public static class HistogramTool
    {
        public static long[] GetHistogram(this IBitmapData bitmapData)
        {
            long[] histogram = Array.Empty<long>();

            // Each histogram is as long as the number of possible pixel values, so a pixel value
            // indexes its own bin directly; any other format returns the empty array.
            switch ((KnownFormat)bitmapData.PixelFormat)
            {
                case KnownFormat.Gray_8U:
                    histogram = new long[256];
                    for (int y = 0; y < bitmapData.Height; y++)
                    {
                        var line = bitmapData.GetLine<byte>(y);
                        for (int x = 0; x < bitmapData.Width; x++)
                            histogram[line[x]]++;
                    }

                    break;
                case KnownFormat.Gray_16U:
                    histogram = new long[65536];
                    for (int y = 0; y < bitmapData.Height; y++)
                    {
                        var line = bitmapData.GetLine<ushort>(y);
                        for (int x = 0; x < bitmapData.Width; x++)
                            histogram[line[x]]++;
                    }

                    break;
            }

            return histogram;
        }

        /// <summary>
        /// 获取截取的下限灰度
        /// </summary>
        /// <param name="bottomCut">下限截取灰度</param>
        public static float GetBottomLevelGray16(this IBitmapData bitmapData, float percent, ushort bottomCut = 0)
        {
            if (percent < 0 || percent > 1)
                throw new ArgumentException(nameof(percent));

            var histogram = bitmapData.GetHistogramGray16(bottomCut, 65535);

            // The target counts only the pixels kept by the histogram, those at or above bottomCut.
            float total = percent * histogram.Sum();
            long count = 0;
            // Cumulative walk from gray 0 upward; the result is the first gray at which the
            // running count reaches the target. With 1,000 kept pixels and percent 0.1, that is
            // the first gray whose running count is at least 100. Bins below bottomCut are empty
            // and add nothing.
            for (int i = 0; i < histogram.Length; i++)
            {
                count += histogram[i];

                if (count >= total)
                    return (float)i;
            }

            // Fallback when the target is never reached; it reports the highest 16-bit level,
            // 65535.
            return histogram.Length - 1;
        }

        /// <summary>
        /// 获取截取的上限灰度
        /// </summary>
        public static float GetTopLevelGray16(this IBitmapData bitmapData, float percent, ushort topCut = 65535)
        {
            if (percent < 0 || percent > 1)
                throw new ArgumentException(nameof(percent));

            var histogram = bitmapData.GetHistogramGray16(0, topCut);

            // The target counts only the pixels kept by the histogram, those at or below topCut.
            double total = percent * histogram.Sum();
            long count = 0;
            // Walks down from 65535, so the result is the highest gray at which at least percent
            // of the kept pixels lie at or above it.
            for (int i = histogram.Length - 1; i >= 0; i--)
            {
                count += histogram[i];

                if (count >= total)
                    return (float)i;
            }

            // Fallback when the target is never reached; again 65535.
            return histogram.Length - 1;
        }

        public static long[] GetHistogramGray16(this IBitmapData bitmapData, ushort bottomCut, ushort topCut)
        {
            long[] histogram;
            if ((KnownFormat)bitmapData.PixelFormat == KnownFormat.Gray_16U)
            {
                // Always 65536 bins indexed by raw value. Pixels outside bottomCut..topCut, both
                // ends included, are not counted, so their bins stay zero.
                histogram = new long[65536];
                for (int y = 0; y < bitmapData.Height; y++)
                {
                    var line = bitmapData.GetLine<ushort>(y);
                    for (int x = 0; x < bitmapData.Width; x++)
                        if (line[x] >= bottomCut && line[x] <= topCut)
                            histogram[line[x]]++;
                }
            }
            else
            {
                // Only Gray_16U is accepted; any other format throws here, whereas GetHistogram
                // returns an empty array.
                throw new NotSupportedException();
            }

            return histogram;
        }

        public static void FitHistogramGray16(this IBitmapData bitmapData, ushort bottomCut, ushort topCut)
        {
            // Held as float so the division below is done in floating point; integer division
            // would collapse every value below topCut to 0.
            float k = topCut - bottomCut;
            for (int y = 0; y < bitmapData.Height; y++)
            {
                var line = bitmapData.GetLine<ushort>(y);
                for (int x = 0; x < bitmapData.Width; x++)
                {
                    // Pixels are rewritten in place: those below bottomCut become 0, those above
                    // topCut become 65535, and the rest are stretched linearly. With cuts 1000 and
                    // 3000, a value of 2000 gives 0.5 * 65535 = 32767.5, truncated to 32767.
                    if (line[x] < bottomCut)
                        line[x] = 0;
                    else if (line[x] > topCut)
                        line[x] = 65535;
                    else
                        line[x] = (ushort)((line[x] - bottomCut) / k * 65535);
                }
            }
        }

        public static void FitHistogramGray16(this IBitmapData bitmapData, ushort bottomCut, ushort topCut, ushort outMin, ushort outMax)
        {
            // Same stretch, but into outMin..outMax. With cuts 1000 and 3000 and an output of
            // 100..200, a value of 2000 becomes 0.5 * 100 + 100 = 150.
            float k = topCut - bottomCut;
            float outK = outMax - outMin;
            for (int y = 0; y < bitmapData.Height; y++)
            {
                var line = bitmapData.GetLine<ushort>(y);
                for (int x = 0; x < bitmapData.Width; x++)
                {
                    // Clipped pixels still go to 0 and 65535, not to outMin and outMax.
                    if (line[x] < bottomCut)
                        line[x] = 0;
                    else if (line[x] > topCut)
                        line[x] = 65535;
                    else
                        line[x] = (ushort)((line[x] - bottomCut) / k * outK + outMin);
                }
            }
        }
    }
}
