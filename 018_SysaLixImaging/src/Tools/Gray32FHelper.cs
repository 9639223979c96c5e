/*
 * Builds fixed-bin histograms of single-precision float gray images and reads cut-off levels back
 * from them. Pixels are read row by row as float lines, and NaN values are skipped. The
 * self-ranging overload scans once for the smallest and largest value, then hands those bounds to
 * the fixed-range overload for a second pass. The two level readers take a finished histogram with
 * its min and max and walk it from the top or from the bottom.
 */
using System.Linq;

namespace SysaLix.Imaging.Tools
{
    public static class Gray32FHelper
    {
        public static long[] GetHistogramGray32F(this IBitmapData image, float min, float max, int steps)
        {
            long[] histogram = new long[steps];

            // Width of the value range; the bins are spread across it in steps - 1 intervals.
            float k = (float)(max - min);

            for (int y = 0; y < image.Height; y++)
            {
                var line = image.GetLine<float>(y);
                for (int x = 0; x < image.Width; x++)
                {
                    float value = line[x];
                    if (float.IsNaN(value))
                        continue;
                    // Scales the value into a bin index: with min 0, max 10 and 11 steps, 5.0
                    // gives 5 / 10 * 10 = 5. The int cast truncates toward zero, so a value that
                    // scales to between -1 and 0 still lands in bin 0.
                    int z = (int)((value - min) / k * (steps - 1));
                    // Values that scale outside 0..steps-1 are dropped rather than clamped.
                    if (z >= 0 && z <= steps - 1)
                        histogram[z]++;
                }
            }

            return histogram;
        }

        public static long[] GetHistogramGray32F(this IBitmapData image, int steps, out float min, out float max)
        {
            // If the image is empty or every pixel is NaN, these starting values are never
            // replaced and come back through the out parameters as float.MaxValue and
            // float.MinValue.
            float min_ = float.MaxValue;
            float max_ = float.MinValue;

            for (int y = 0; y < image.Height; y++)
            {
                var line = image.GetLine<float>(y);
                for (int x = 0; x < image.Width; x++)
                {
                    float value = line[x];
                    if (float.IsNaN(value))
                        continue;

                    min_ = value < min_ ? value : min_;
                    max_ = value > max_ ? value : max_;
                }
            }

            min = min_;
            max = max_;

            return image.GetHistogramGray32F(min_, max_, steps);
        }

        public static float GetTopHistogram32F(long[] histogram, float percent, float min, float max)
        {
            // Target pixel count as a fraction of all counted pixels; the cast truncates, so 0.01
            // of 1,050 counts gives 10.
            long total = (long)(histogram.Sum() * percent);
            float k = max - min;

            long count = 0;
            // Walks from the highest bin down until the running count reaches the target. It then
            // maps that bin index back to a value as min + i / length * range, so bin 90 of 100
            // over 0..1 gives 0.9.
            for (int i = histogram.Length - 1; i >= 0; i--)
            {
                count += histogram[i];
                if (count >= total)
                    return min + (float)i / histogram.Length * k;
            }

            // Returned only when the running count never reaches the target, for instance when
            // percent is above 1.
            return min;
        }

        public static float GetBottomHistogram32F(long[] histogram, float percent, float min, float max)
        {
            long total = (long)(histogram.Sum() * percent);
            float k = max - min;

            long count = 0;
            // Same mapping, but accumulating from the lowest bin upward, so the result is the
            // level below which the given fraction of pixels lies.
            for (int i = 0; i < histogram.Length; i++)
            {
                count += histogram[i];
                if (count >= total)
                    return min + (float)i / histogram.Length * k;
            }

            return min;
        }
    }
}
