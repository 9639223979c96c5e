using System;
using System.Threading.Tasks;
using OpenCvSharp;
using SysaLix.Imaging;
using SysaLix.Imaging.OpenCvSharp;

namespace Utility
{
    /// <summary>
    /// Channel extraction and the copper thresholding used by the inspection (009) and the threshold
    /// designer (025), built on the tools above.
    /// </summary>
    public static partial class Tools
    {
        /// <summary>
        /// 提取颜色通道（编号同 DaldeZo.Common.Material.ColorChannel）：0 B、1 G、2 R；
        /// 3 R_B、4 R_G、5 R_G__B 为所列通道的平均值。返回新的8位灰度图，由调用者释放。
        /// </summary>
        public static BitmapData ExtractChannel(IBitmapData dib, uint channel)
        {
            if (dib.PixelFormat != PixelFormatInfo.BGR_8U)
                throw new ArgumentException("输入图像必须为24位图片", nameof(dib));
            if (channel <= 2) return dib.CvExtractChannel((int)channel);
            float[] weights = channel switch
            {
                3 => new[] { 0.5f, 0f, 0.5f },
                4 => new[] { 0f, 0.5f, 0.5f },
                5 => new[] { 1f / 3, 1f / 3, 1f / 3 },
                _ => throw new ArgumentOutOfRangeException(nameof(channel), channel, "通道编号须为0~5")
            };
            var result = new BitmapData(dib.Width, dib.Height, PixelFormatInfo.Gray_8U, true);
            try
            {
                using var src = dib.AsMat();
                using var dst = result.AsMat();
                using var m = Mat.FromPixelData(1, 3, MatType.CV_32FC1, weights);
                Cv2.Transform(src, dst, m);
                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 灰度图二值化并去除弱边（原地修改）。亮度达到 thresh1 的是铜（255）；介于 thresh2 与 thresh1 之间的弱像素，
        /// 在铜外扩 edgeWidth 的拓展边内算作铜，拓展边以外的为弱残留：keepWeekResidual 时保留，其中紧贴拓展边界的在
        /// removeResidualAtExtendBorder 时去除；其余为0。thresh2 不小于 thresh1 时即为 thresh1 的单阈值。
        /// </summary>
        /// <param name="useCuda">无 CUDA，不使用</param>
        /// <param name="parallel">按行并行处理</param>
        public static unsafe void Gray2MonoRemoveWeekEdge(IBitmapData gray, int thresh1, int thresh2, int edgeWidth,
            bool keepWeekResidual, bool removeResidualAtExtendBorder, bool useCuda = false, bool parallel = false)
        {
            if (gray.PixelFormat != PixelFormatInfo.Gray_8U)
                throw new ArgumentException("输入图像必须为8位灰度图片", nameof(gray));
            int width = gray.Width, height = gray.Height;
            using var band = new BitmapData(width, height, PixelFormatInfo.Gray_8U, true);
            using var border = new BitmapData(width, height, PixelFormatInfo.Gray_8U, true);
            byte* pGray = (byte*)gray.Scan0, pBand = (byte*)band.Scan0, pBorder = (byte*)border.Scan0;
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                pBand[y * band.Stride + x] = pGray[y * gray.Stride + x] >= thresh1 ? (byte)255 : (byte)0;
            // The copper widened by edgeWidth is the extended edge; one pixel more gives its border.
            if (edgeWidth > 0) expand(band.Scan0, width, band.Stride, height, edgeWidth);
            band.CopyPixelsTo(border);
            expand(border.Scan0, width, border.Stride, height, 1);

            int strideGray = gray.Stride, strideBand = band.Stride, strideBorder = border.Stride;
            void Row(int y)
            {
                byte* g = pGray + y * strideGray, b = pBand + y * strideBand, e = pBorder + y * strideBorder;
                for (int x = 0; x < width; x++)
                {
                    var v = g[x];
                    bool on;
                    if (v >= thresh1) on = true;
                    else if (v < thresh2) on = false;
                    else if (b[x] != 0) on = true;
                    else on = keepWeekResidual && !(removeResidualAtExtendBorder && e[x] != 0);
                    g[x] = on ? (byte)255 : (byte)0;
                }
            }

            if (parallel) Parallel.For(0, height, Row);
            else
                for (int y = 0; y < height; y++) Row(y);
        }

        /// <summary>
        /// 手动取得铜膜与板的亮度。mask 中非0（≥128）的像素不计（孔与遮罩），亮度低于 blackValue 的算作基板也不计；
        /// 其余像素按 Otsu 阈值分为亮（铜）暗（板）两类，各取中位数。
        /// </summary>
        /// <param name="copperRatio">计入的像素中铜所占比例</param>
        /// <param name="blackLevel">低于 blackValue 的像素的平均亮度，没有时为0</param>
        public static unsafe void GetDarkBrightnessManual(IBitmapData gray, IBitmapData mask, int blackValue,
            out int copperValue, out float copperRatio, out int boardValue, out float blackLevel)
        {
            if (gray.PixelFormat != PixelFormatInfo.Gray_8U)
                throw new ArgumentException("输入图像必须为8位灰度图片", nameof(gray));
            var hist = new long[256];
            long blackCount = 0, blackSum = 0;
            int width = Math.Min(gray.Width, mask?.Width ?? gray.Width), height = Math.Min(gray.Height, mask?.Height ?? gray.Height);
            byte* pGray = (byte*)gray.Scan0, pMask = mask == null ? null : (byte*)mask.Scan0;
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                if (pMask != null && pMask[y * mask.Stride + x] >= 128) continue;
                var v = pGray[y * gray.Stride + x];
                if (v < blackValue)
                {
                    blackCount++;
                    blackSum += v;
                }
                else hist[v]++;
            }

            blackLevel = blackCount > 0 ? (float)blackSum / blackCount : 0;
            long total = 0, sum = 0;
            for (int i = 0; i < 256; i++)
            {
                total += hist[i];
                sum += i * hist[i];
            }

            // Otsu split between board (dark) and copper (bright).
            int split = 255;
            double best = -1, countLow = 0, sumLow = 0;
            for (int i = 0; i < 255; i++)
            {
                countLow += hist[i];
                sumLow += i * hist[i];
                double countHigh = total - countLow;
                if (countLow == 0 || countHigh == 0) continue;
                double d = sumLow / countLow - (sum - sumLow) / countHigh, between = countLow * countHigh * d * d;
                if (between > best)
                {
                    best = between;
                    split = i;
                }
            }

            boardValue = Median(hist, 0, Math.Min(split, 255));
            copperValue = split < 255 ? Median(hist, split + 1, 255) : boardValue;
            long copperCount = 0;
            for (int i = split + 1; i < 256; i++) copperCount += hist[i];
            copperRatio = total > 0 ? (float)copperCount / total : 0;
        }

        private static int Median(long[] hist, int from, int to)
        {
            long count = 0;
            for (int i = from; i <= to; i++) count += hist[i];
            if (count == 0) return 0;
            long acc = 0;
            for (int i = from; i <= to; i++)
            {
                acc += hist[i];
                if (acc * 2 >= count) return i;
            }

            return to;
        }
    }
}
