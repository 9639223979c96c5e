using System;
using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using SysaLix.Imaging.Exceptions;
using Rect = SysaLix.Imaging.Rect;

namespace SysaLix.Imaging.OpenCvSharp
{
    using Point = global::OpenCvSharp.Point;
    using Size = global::OpenCvSharp.Size;

    public static class Processor
    {
        public delegate void CvFunctionDelegate(Mat input, Mat output);

        #region Base

        /// <summary>
        /// OpenCV 滤波
        /// </summary>
        /// <param name="src"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IBitmapData CvFunction(this IBitmapData src, CvFunctionDelegate action)
        {
            // The source view is disposed when this method returns, so the delegate must not keep
            // a reference to the input Mat beyond the call.
            using var mat = src.AsMat();
            // The output Mat is not disposed here; it is handed to CreateAdapter, and the returned
            // bitmap depends on it staying alive.
            var dst = new Mat();
            action.Invoke(mat, dst);
            return dst.CreateAdapter(false);
        }

        /// <summary>
        /// OpenCV 滤波
        /// </summary>
        /// <param name="src"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static void CvAction(this IBitmapData src, Action<Mat> action)
        {
            // The Mat lives only for the duration of the action; anything the action wants to keep
            // must be copied out before it returns.
            using var mat = src.AsMat();
            action.Invoke(mat);
        }

        #region copy

        /// <summary>
        /// 复制图像内容到另一张图像
        /// </summary>
        /// <param name="mask">复制掩码，非0将复制</param>
        /// <param name="dst">目标图像</param>
        public static void CvCopyTo(this IBitmapData src, IBitmapData dst, IBitmapData mask = null)
        {
            // Only the overlap of the two images is copied, through the same region of the mask.
            var srcRect = src.GetRect();
            var dstRect = dst.GetRect();
            var bothRect = srcRect.Intersect(dstRect);
            if (bothRect.IsEmpty) return;

            using var subBitmapData1 = src.CreateSubRef(bothRect);
            using var subBitmapData2 = dst.CreateSubRef(bothRect);
            using var srcMat = subBitmapData1.AsMat();
            using var dstMat = subBitmapData2.AsMat();
            // A null mask copies the whole overlap.
            if (mask == null)
            {
                Cv2.CopyTo(srcMat, dstMat);
                return;
            }
            using var subMask = mask.CreateSubRef(bothRect);
            using var maskMat = subMask.AsMat();
            Cv2.CopyTo(srcMat, dstMat, maskMat);
        }

        /// <summary>
        /// 复制图像内容到另一张图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="maskPolyPoints">复制掩码</param>
        public static void CvCopyTo(this IBitmapData src, IBitmapData dst, Point[] maskPolyPoints)
        {
            src.CvCopyTo(dst, maskPolyPoints == null ? null : new[] { new OpenCvPoly(maskPolyPoints) });
        }

        /// <summary>
        /// 复制图像内容到另一张图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="maskPolyPoints">复制掩码</param>
        public static void CvCopyTo(this IBitmapData src, IBitmapData dst, OpenCvPoly[] maskPolyPoints)
        {
            // The overlap of the two images sets the size of the mask bitmap built below.
            var srcRect = src.GetRect();
            var dstRect = dst.GetRect();
            var bothRect = srcRect.Intersect(dstRect);
            if (bothRect.IsEmpty) return;
            using var subBitmapData1 = src.CreateSubRef(bothRect);
            using var subBitmapData2 = dst.CreateSubRef(bothRect);
            using var srcMat = subBitmapData1.AsMat();
            using var dstMat = subBitmapData2.AsMat();
            // A null or empty array copies the whole overlap with no mask at all.
            if (maskPolyPoints == null || maskPolyPoints.Length < 1)
            {
                Cv2.CopyTo(srcMat, dstMat);
                return;
            }

            // The mask starts as a new Gray_8U bitmap of the overlap size; only pixels inside the
            // filled polygons are set to white, so only those get copied.
            using var maskData = new BitmapData(bothRect.Width, bothRect.Height, PixelFormatInfo.Gray_8U);
            using var maskMat = maskData.AsMat();
            var pts = new Point[maskPolyPoints.Length][];
            // FillPoly takes one point array per polygon, so each OpenCvPoly contributes its own
            // outline.
            for (var i = 0; i < pts.Length; i++)
            {
                pts[i] = maskPolyPoints[i].PolyPoints;
            }

            // White on a Gray_8U mask is 255. Any non-zero mask pixel marks a pixel to copy.
            Cv2.FillPoly(maskMat, pts, Scalar.White);
            Cv2.CopyTo(srcMat, dstMat, maskMat);
        }

        #endregion

        #endregion

        #region Histograms

        /// <summary>
        /// 计算直方图
        /// </summary>
        /// <param name="src">仅支持8数图像</param>
        /// <param name="mask"></param>
        /// <param name="histSize"></param>
        /// <param name="rangeStart"></param>
        /// <param name="rangeEnd"></param>
        /// <returns></returns>
        public static unsafe float[] CvCalcHist(this IBitmapData src, IBitmapData mask, int histSize, float rangeStart, float rangeEnd)
        {
            // Only channel 0 is counted, so a multi-channel source gives the histogram of its
            // first channel.
            using var srcMat = src.AsMat();
            using var maskMat = mask?.AsMat();
            using Mat outputMat = new Mat();
            Cv2.CalcHist(new[] { srcMat }, new[] { 0 }, maskMat, outputMat,
                1, new[] { histSize }, new[] { new Rangef(rangeStart, rangeEnd) });
            // The histogram Mat holds histSize float bins. They are read in place through the
            // native pointer and copied out before the Mat is disposed.
            Span<float> span = new Span<float>(outputMat.Data.ToPointer(), histSize);
            return span.ToArray();
        }

        /// <summary>
        /// Returns the bin index, not an intensity value, where the share counted from the top bin
        /// down first goes above the top fraction. Example: with 100 pixels, top 0.05 and bins 255,
        /// 254 and 253 holding 2, 2 and 3, the running share reaches 0.07 at bin 253, so 253 is
        /// returned.
        /// </summary>
        public static unsafe float CvCalcHistTop(this IBitmapData src, IBitmapData mask, int histSize, float rangeStart,
            float rangeEnd, float top)
        {
            using var srcMat = src.AsMat();
            using var maskMat = mask?.AsMat();
            using Mat outputMat = new Mat();
            Cv2.CalcHist(new[] { srcMat }, new[] { 0 }, maskMat, outputMat,
                1, new[] { histSize }, new[] { new Rangef(rangeStart, rangeEnd) });
            Span<float> span = new Span<float>(outputMat.Data.ToPointer(), histSize);
            // The share is taken against all pixels of the source, whether or not a mask is
            // passed.
            var total = src.Width * src.Height;
            double value = 0;
            // The scan runs from the highest bin downward, so the result is an upper percentile.
            for (int i = span.Length - 1; i >= 0; i--)
            {
                value += span[i];
                if (value / total > top)
                {
                    return i;
                }
            }

            // Returns 0 when the running share never goes above top, for example when top is 1 or
            // more.
            return 0;
        }

        /// <summary>
        /// This mirrors CvCalcHistTop but scans upward from bin 0, giving the lower percentile bin
        /// index.
        /// </summary>
        public static unsafe float CvCalcHistBottom(this IBitmapData src, IBitmapData mask, int histSize,
            float rangeStart,
            float rangeEnd, float bottom)
        {
            using var srcMat = src.AsMat();
            using var maskMat = mask?.AsMat();
            using Mat outputMat = new Mat();
            Cv2.CalcHist(new[] { srcMat }, new[] { 0 }, maskMat, outputMat,
                1, new[] { histSize }, new[] { new Rangef(rangeStart, rangeEnd) });
            Span<float> span = new Span<float>(outputMat.Data.ToPointer(), histSize);
            // The denominator is the full source area, as in CvCalcHistTop.
            var total = src.Width * src.Height;
            double value = 0;
            for (int i = 0; i < span.Length; i++)
            {
                value += span[i];
                if (value / total > bottom)
                {
                    return i;
                }
            }

            // Returns the last bin when the running share never goes above bottom.
            return span.Length - 1;
        }

        /// <summary>
        /// Color conversion:RGB to HSV
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="fullHsv"></param>
        public static void CvtColorToHSV(this IBitmapData src, IBitmapData dst, bool fullHsv)
        {
            // Only BGR_8U input is accepted because the conversion codes below assume BGR channel
            // order.
            if (src.PixelFormat != PixelFormatInfo.BGR_8U)
            {
                throw new ImageException("输入图像格式需要为BGR_8U");
            }

            using var mat = src.AsMat();
            using var dstMat = dst.AsMat();
            // The full variant spreads hue over 0 to 255. The plain variant keeps hue in 0 to 179
            // so it fits in 8 bits.
            Cv2.CvtColor((InputArray)mat, (OutputArray)dstMat, fullHsv
                ? ColorConversionCodes.BGR2HSV_FULL
                : ColorConversionCodes.BGR2HSV);
        }

        /// <summary>
        /// Color conversion:RGB to HSV
        /// </summary>
        /// <param name="src"></param>
        /// <param name="fullHsv"></param>
        /// <returns></returns>
        public static IBitmapData CvtColorToHSV(this IBitmapData src, bool fullHsv)
        {
            if (src.PixelFormat != PixelFormatInfo.BGR_8U)
            {
                throw new ImageException("输入图像格式需要为BGR_8U");
            }

            // The clone keeps the source format. HSV output is also three 8-bit channels, so the
            // buffer size matches.
            var bitmapData = src.EmptyClone();
            try
            {
                using var mat = src.AsMat();
                using var dst = bitmapData.AsMat();
                Cv2.CvtColor((InputArray)mat, (OutputArray)dst, fullHsv
                    ? ColorConversionCodes.BGR2HSV_FULL
                    : ColorConversionCodes.BGR2HSV);
                return bitmapData;
            }
            catch
            {
                // The new bitmap is disposed on failure so the caller never receives or leaks a
                // half-built image.
                bitmapData.Dispose();
                throw;
            }
        }

        #endregion

        #region LUT

        /// <summary>
        /// 图像转换LUT（Look Up Table)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="table"></param>
        /// <typeparam name="TPixel"></typeparam>
        public static unsafe void CvLutTo<TPixel>(this IBitmapData src, IBitmapData dst, TPixel[] table)
            where TPixel : unmanaged
        {
            // Each table entry must be exactly as large as one source pixel, because the table is
            // wrapped as a Mat of the source's own type.
            if (sizeof(TPixel) != src.BytesPerPixel)
            {
                throw new ImageException("sizeof(TPixel) is not matched");
            }

            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            // Pinning the array lets the lookup Mat wrap it without a copy. The Mat is created and
            // disposed inside the fixed block so it never points at memory that has moved. An
            // empty table fails here when the first element is read.
            fixed (void* p = &table[0])
            {
                using Mat lut = Mat.FromPixelData(1, table.Length, MatHelper.GetMatType(src.PixelFormat), new IntPtr(p));
                // OpenCV expects 256 entries for an 8-bit source, so the table length must fit the
                // source depth.
                Cv2.LUT(srcMat, lut, dstMat);
            }
        }

        /// <summary>
        /// 图像转换LUT（Look Up Table)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="table"></param>
        /// <typeparam name="TPixel"></typeparam>
        public static unsafe IBitmapData CvLut<TPixel>(this IBitmapData src, TPixel[] table)
            where TPixel : unmanaged
        {
            if (sizeof(TPixel) != src.BytesPerPixel)
            {
                throw new ImageException("sizeof(TPixel) is not matched");
            }

            // The destination has the same size and format as the source.
            var dst = src.EmptyClone();
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            fixed (void* p = &table[0])
            {
                using Mat lut = Mat.FromPixelData(1, table.Length, MatHelper.GetMatType(src.PixelFormat), new IntPtr(p));
                Cv2.LUT(srcMat, lut, dstMat);
            }

            return dst;
        }

        #endregion

        #region Morphology Operations

        /// <summary>
        /// 图像腐蚀，使用3*3的Rect
        /// </summary>
        /// <param name="iterations"></param>
        /// <param name="borderType"></param>
        /// <returns></returns>
        public static IBitmapData CvErode(this IBitmapData src, int iterations, BorderTypes borderType)
        {
            // The destination is disposed if the operation throws, and is returned to the caller
            // only on success.
            var dst = src.EmptyClone();
            try
            {
                using var srcMat = src.AsMat();
                using var dstMat = dst.AsMat();
                // ReSharper disable once RedundantArgumentDefaultValue
                Cv2.Erode(srcMat, dstMat, null, null, iterations, borderType);
                return dst;
            }
            catch
            {
                dst.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 图像膨胀
        /// </summary>
        /// <param name="iterations"></param>
        /// <param name="borderType"></param>
        /// <returns></returns>
        public static IBitmapData CvDilate(this IBitmapData src, int iterations, BorderTypes borderType)
        {
            var dst = src.EmptyClone();
            try
            {
                using var srcMat = src.AsMat();
                using var dstMat = dst.AsMat();
                // ReSharper disable once RedundantArgumentDefaultValue
                Cv2.Dilate(srcMat, dstMat, null, null, iterations, borderType);
                return dst;
            }
            catch
            {
                dst.Dispose();
                throw;
            }
        }

        #endregion

        #region Filling a Connected Component

        /// <summary>
        /// The source is filled in place. When no mask is given, an empty Mat is passed, which
        /// tells OpenCV to run the fill without a mask.
        /// </summary>
        public static void CvFloodFill(this IBitmapData src, IBitmapData mask, int seedX, int seedY, Scalar color)
        {
            using var srcMat = src.AsMat();
            // ReSharper disable once UseObjectOrCollectionInitializer
            using Mat maskMat = (mask != null ? mask.AsMat() : null) ?? new Mat();
            Cv2.FloodFill(srcMat, maskMat, new Point(seedX, seedY), color);
        }

        /// <summary>
        ///  Fills a connected component with the given color
        /// </summary>
        /// <param name="src">Input/Output 1- or 3-channel, 8-bit, or floating-point image. It is modified by the function unless the #FLOODFILL_MASK_ONLY flag is set in the second variant of the function. See the details below.</param>
        /// <param name="mask">(For the second function only) Operation mask that should be a single-channel 8-bit image, 2 pixels wider and 2 pixels taller than image. Since this is both an input and output parameter, you must take responsibility of initializing it. Flood-filling cannot go across non-zero pixels in the input mask. For example, an edge detector output can be used as a mask to stop filling at edges. On output, pixels in the mask corresponding to filled pixels in the image are set to 1 or to the specified value in flags as described below. Additionally, the function fills the border of the mask with ones to simplify internal processing. It is therefore possible to use the same mask in multiple calls to the function to make sure the filled areas do not overlap.</param>
        /// <param name="seedX">Starting point x coordinate.</param>
        /// <param name="seedY">Starting point y coordinate.</param>
        /// <param name="color">New value of the repainted domain pixels.</param>
        /// <param name="rect">Optional output parameter set by the function to the minimum bounding rectangle of the repainted domain.</param>
        /// <param name="loDiff">Maximal lower brightness/color difference between the currently observed pixel and one of its neighbors belonging to the component, or a seed pixel being added to the component.</param>
        /// <param name="upDiff">Maximal upper brightness/color difference between the currently observed pixel and one of its neighbors belonging to the component, or a seed pixel being added to the component.</param>
        /// <param name="fillFlags">The first variant of the function</param>
        /// <remarks>
        ///   Operation modes:
        /// <list type="bullet">
        /// <item><description>    Color <em>lo</em>D or: the range of colors in the latter case
        ///              is defined by <em>lo</em>D and <em>up</em>D, respectively.
        ///              The color at the (x, y) pixel is replaced with the new value (unless
        ///              <c>FloodFillFlags.MaskOnly</c> in the case of the second variant)
        ///              only if
        ///              o the pixel is within the specified domain;
        ///              o the pixel is (<em>or the pixels are</em>) connected to the seed pixel
        ///              by a chain of neighbor pixels within the specified domain.</description></item>
        /// <item><description>    The function fills the domain by
        ///              processing a 4- or 8-connected neighborhood of every pixel that is added
        ///              to the component. Functions in the latter case and all the
        ///              functions in the second variant works with 4-connectivity.
        /// </description></item>
        /// </list>
        /// </remarks>
        public static void CvFloodFill(this IBitmapData src, IBitmapData mask, int seedX, int seedY, Scalar color,
            out Rect rect, Scalar loDiff, Scalar upDiff, FloodFillFlags fillFlags = FloodFillFlags.Link4)
        {
            using var srcMat = src.AsMat();
            using var maskMat = (mask != null ? mask.AsMat() : null) ?? new Mat();
            // The fill is done in the source pixels. The bounding box OpenCV reports is then
            // copied into the in-house Rect.
            Cv2.FloodFill(srcMat, maskMat, new Point(seedX, seedY), color, out var outRect, loDiff, upDiff, fillFlags);
            rect = new Rect(outRect.X, outRect.Y, outRect.Width, outRect.Height);
        }

        #endregion

        #region Geometric Image Transformations

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="dst">destination image; it has the size <em>dsize</em> (when it is non-zero) or the size computed from
        ///      <em>src.size()</em>, <em>fx</em>, and <em>fy</em>;</param>
        public static void CvResizeTo(this IBitmapData src, IBitmapData dst)
        {
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            // The target size comes from the destination bitmap, so its dimensions decide the
            // scale. The scale factors are 0 because an explicit size is given.
            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="dst">destination image; it has the size <em>dsize</em> (when it is non-zero) or the size computed from
        ///      <em>src.size()</em>, <em>fx</em>, and <em>fy</em>;</param>
        public static void CvResizeTo(this IBitmapData src, IBitmapData dst, InterpolationFlags interpolation)
        {
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 
                0, 0, interpolation);
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        [Obsolete("使用更规范的命名方法：CvResize")]
        public static BitmapData CvResizeTo(this IBitmapData src, int width, int height)
        {
            // A new bitmap of the requested size with the source format is allocated, and the
            // caller owns it.
            var dst = new BitmapData(width, height, src.PixelFormat);
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
            return dst;
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="widthRatio"></param>
        /// <param name="heightRatio"></param>
        [Obsolete("使用更规范的命名方法：CvResize")]
        public static BitmapData CvResizeTo(this IBitmapData src, float widthRatio, float heightRatio)
        {
            // Returns null when both ratios are 0, since no output size can be derived.
            if (widthRatio == 0 && heightRatio == 0)
            {
                return null;
            }

            // When one ratio is 0, that side is derived from the other so the aspect ratio is
            // kept. Example: a 400 by 200 source with ratios 0.5 and 0 gives a width of 200 and a
            // height of 200 / 2 = 100.
            var whDiff = (float)src.Width / src.Height;
            // The int casts truncate, so a small ratio can round a side down to 0.
            var width = (int)(src.Width * widthRatio);
            var height = (int)(src.Height * heightRatio);

            if (width == 0)
            {
                width = (int)(height * whDiff);
            }

            if (height == 0)
            {
                height = (int)(width / whDiff);
            }

            var dst = new BitmapData(width, height, src.PixelFormat);

            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
            return dst;
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="dst">destination image; it has the size <em>dsize</em> (when it is non-zero) or the size computed from
        ///      <em>src.size()</em>, <em>fx</em>, and <em>fy</em>;</param>
        [Obsolete("使用更规范的命名方法：CvResizeTo")]
        public static void CvResize(this IBitmapData src, IBitmapData dst)
        {
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static BitmapData CvResize(this IBitmapData src, int width, int height)
        {
            var dst = new BitmapData(width, height, src.PixelFormat);
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
            return dst;
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static BitmapData CvResize(this IBitmapData src, int width, int height, InterpolationFlags interpolation)
        {
            var dst = new BitmapData(width, height, src.PixelFormat);
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height),
                0, 0, interpolation);
            return dst;
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="widthRatio"></param>
        /// <param name="heightRatio"></param>
        public static BitmapData CvResize(this IBitmapData src, float widthRatio, float heightRatio)
        {
            // Both ratios at 0 return null, and the caller must check for it.
            if (widthRatio == 0 && heightRatio == 0)
            {
                return null;
            }

            // This aspect rule is the same one used by the obsolete ratio overload. A ratio of 0
            // on one side keeps the source width-to-height proportion.
            var whDiff = (float)src.Width / src.Height;
            var width = (int)(src.Width * widthRatio);
            var height = (int)(src.Height * heightRatio);

            if (width == 0)
            {
                width = (int)(height * whDiff);
            }

            if (height == 0)
            {
                height = (int)(width / whDiff);
            }

            var dst = new BitmapData(width, height, src.PixelFormat);

            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                InterpolationFlags.Linear);
            return dst;
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="widthRatio"></param>
        /// <param name="heightRatio"></param>
        public static BitmapData CvResize(this IBitmapData src, float widthRatio, float heightRatio, InterpolationFlags interpolation)
        {
            if (widthRatio == 0 && heightRatio == 0)
            {
                return null;
            }

            // Both sides are truncated toward zero. A 0 ratio is filled in from the other side
            // using the source aspect ratio.
            var whDiff = (float)src.Width / src.Height;
            var width = (int)(src.Width * widthRatio);
            var height = (int)(src.Height * heightRatio);

            if (width == 0)
            {
                width = (int)(height * whDiff);
            }

            if (height == 0)
            {
                height = (int)(width / whDiff);
            }

            var dst = new BitmapData(width, height, src.PixelFormat);

            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();

            Cv2.Resize(srcMat, dstMat,
                new Size(dst.Width, dst.Height), 0, 0,
                interpolation);
            return dst;
        }

        #endregion

        #region Miscellaneous Image Transformations

        /// <summary>
        /// 图像翻转
        /// </summary>
        public static void CvFlip(this IBitmapData src, IBitmapData dst, FlipType flip)
        {
            // Both views are created before the switch, even for FlipType.None, where the copy
            // goes through CopyPixelsTo instead.
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            switch (flip)
            {
                case FlipType.None:
                    src.CopyPixelsTo(dst);
                    break;
                // FlipMode.Y mirrors around the vertical axis, which is a left-to-right flip.
                case FlipType.Horizontal:
                    Cv2.Flip(srcMat, dstMat, FlipMode.Y);
                    break;
                // FlipMode.X mirrors around the horizontal axis, which is a top-to-bottom flip.
                case FlipType.Vertical:
                    Cv2.Flip(srcMat, dstMat, FlipMode.X);
                    break;
                case FlipType.Both:
                    Cv2.Flip(srcMat, dstMat, FlipMode.XY);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flip), flip, null);
            }
        }

        /// <summary>
        /// 图像翻转
        /// </summary>
        public static BitmapData CvFlip(this IBitmapData src, FlipType flip)
        {
            // The output has the same size and format as the source. It is disposed before the
            // throw on an unknown flip value.
            var dst = new BitmapData(src.Width, src.Height, src.PixelFormat);
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            switch (flip)
            {
                case FlipType.None:
                    src.CopyPixelsTo(dst);
                    break;
                case FlipType.Horizontal:
                    Cv2.Flip(srcMat, dstMat, FlipMode.Y);
                    break;
                case FlipType.Vertical:
                    Cv2.Flip(srcMat, dstMat, FlipMode.X);
                    break;
                case FlipType.Both:
                    Cv2.Flip(srcMat, dstMat, FlipMode.XY);
                    break;
                default:
                    dst.Dispose();
                    throw new ArgumentOutOfRangeException(nameof(flip), flip, null);
            }

            return dst;
        }

        #endregion

        #region Rotation

        /// <summary>
        /// 图像旋转
        /// </summary>
        public static void CvRotate(this IBitmapData src, IBitmapData dst, RotateType rotate)
        {
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            switch (rotate)
            {
                case RotateType.None:
                    src.CopyPixelsTo(dst);
                    break;
                case RotateType.Rotate90:
                    Cv2.Rotate(srcMat, dstMat, RotateFlags.Rotate90Clockwise);
                    break;
                // Flipping both axes is the same as a 180 degree rotation, so no separate rotate
                // call is needed.
                case RotateType.Rotate180:
                    Cv2.Flip(srcMat, dstMat, FlipMode.XY);
                    break;
                case RotateType.Rotate270:
                    Cv2.Rotate(srcMat, dstMat, RotateFlags.Rotate90Counterclockwise);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rotate), rotate, null);
            }
        }

        /// <summary>
        /// 图像旋转
        /// </summary>
        /// <param name="src"></param>
        /// <param name="rotate"></param>
        public static BitmapData CvRotate(this IBitmapData src, RotateType rotate)
        {
            // Quarter turns swap width and height. The destination is sized for that before the
            // pixels are written.
            var dst = rotate == RotateType.Rotate90 || rotate == RotateType.Rotate270
                ? new BitmapData(src.Height, src.Width, src.PixelFormat)
                : new BitmapData(src.Width, src.Height, src.PixelFormat);
            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            switch (rotate)
            {
                case RotateType.None:
                    src.CopyPixelsTo(dst);
                    break;
                case RotateType.Rotate90:
                    Cv2.Rotate(srcMat, dstMat, RotateFlags.Rotate90Clockwise);
                    break;
                case RotateType.Rotate180:
                    Cv2.Flip(srcMat, dstMat, FlipMode.XY);
                    break;
                case RotateType.Rotate270:
                    Cv2.Rotate(srcMat, dstMat, RotateFlags.Rotate90Counterclockwise);
                    break;
                default:
                    // The freshly allocated destination is disposed before an unknown rotation
                    // value throws.
                    dst.Dispose();
                    throw new ArgumentOutOfRangeException(nameof(rotate), rotate, null);
            }

            return dst;
        }

        #endregion

        #region OtherOpencvFunc

        /// <summary>
        /// 显示图片
        /// </summary>
        /// <param name="winName">Name of the window.</param>
        public static void CvShow(this IBitmapData src, string winName = "Image")
        {
            using var srcMat = src.AsMat();
            // The Mat is disposed right after ImShow returns, and nothing here waits for a key or
            // keeps the window's data.
            Cv2.ImShow(winName, srcMat);
        }

        #endregion

        #region image threshold operator

        public static IBitmapData CvThresh(this IBitmapData src, double thresh, double maxValue,
            ThresholdTypes thresholdTypes)
        {
            // The output has the same size and format as the source, and it is disposed if the
            // threshold throws.
            var dst = src.EmptyClone();
            try
            {
                using var srcMat = src.AsMat();
                using var dstMat = dst.AsMat();
                Cv2.Threshold(srcMat, dstMat, thresh, maxValue, thresholdTypes);
                return dst;
            }
            catch
            {
                dst.Dispose();
                throw;
            }
        }

        public static IBitmapData CvAdaptiveThreshold(this IBitmapData src,
            double maxValue,
            AdaptiveThresholdTypes adaptiveThresholdTypes,
            ThresholdTypes thresholdTypes,
            int blockSize,
            double c)
        {
            var dst = src.EmptyClone();
            try
            {
                using var srcMat = src.AsMat();
                using var dstMat = dst.AsMat();
                // blockSize is the odd neighbourhood size used for each pixel's local threshold,
                // and c is subtracted from the local mean or weighted sum.
                Cv2.AdaptiveThreshold(srcMat, dstMat, maxValue, adaptiveThresholdTypes, thresholdTypes, blockSize, c);
                return dst;
            }
            catch
            {
                dst.Dispose();
                throw;
            }
        }

        #endregion

        #region image reposition

        public static BitmapData CvRepositionTransform(this IBitmapData src,
            Imaging.Point point1,
            Imaging.Point point2,
            Imaging.Point pointNew1,
            Imaging.Point pointNew2)
        {
            // The point pairs map the old positions to the new ones. The transform is built from
            // these float pairs.
            var points = TransformPoints(point1, point2);
            var pointsNew = TransformPoints(pointNew1, pointNew2);
            var affineMatrix = Cv2.GetAffineTransform(points, pointsNew);

            using var srcMat = src.AsMat();
            // The output has the same size and format as the source, so parts moved out of frame
            // are cut off.
            var dst = src.EmptyClone();
            using var dstMat = dst.AsMat();
            // Areas of the destination with no source pixel mapped to them get the default border
            // fill.
            Cv2.WarpAffine(srcMat, dstMat, affineMatrix, new Size(dst.Width, dst.Height), InterpolationFlags.Linear);
            return dst;
        }

        public static void CvRepositionTransform(this IBitmapData src,
            IBitmapData dst,
            Imaging.Point point1,
            Imaging.Point point2,
            Imaging.Point pointNew1,
            Imaging.Point pointNew2)
        {
            var points = TransformPoints(point1, point2);
            var pointsNew = TransformPoints(pointNew1, pointNew2);
            // The warp output takes the size of the caller's destination, not the source.
            var affineMatrix = Cv2.GetAffineTransform(points, pointsNew);

            using var srcMat = src.AsMat();
            using var dstMat = dst.AsMat();
            Cv2.WarpAffine(srcMat, dstMat, affineMatrix, new Size(dst.Width, dst.Height), InterpolationFlags.Linear);
        }

        /// <summary>
        /// The pair and a third point: the first moved by the pair's difference turned a quarter
        /// turn, so the affine transform of two such triples keeps angles and proportions.
        /// </summary>
        private static Point2f[] TransformPoints(Imaging.Point point1, Imaging.Point point2) => new[]
        {
            new Point2f((float)point1.X, (float)point1.Y),
            new Point2f((float)point2.X, (float)point2.Y),
            new Point2f((float)point1.X - ((float)point2.Y - (float)point1.Y),
                (float)point1.Y + ((float)point2.X - (float)point1.X)),
        };

        #endregion
    }
}
