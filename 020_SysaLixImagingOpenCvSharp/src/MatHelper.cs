/*
 * Converts between OpenCV Mats and the library's bitmap types. AsMat and CreateAdapter only wrap
 * existing memory, while ToMat allocates a Mat and copies pixels into it. The GetPixelFormat
 * overloads map Mat types to library formats, and GetMatType maps back by depth and channel count.
 * These mappings are not symmetric.
 */
using System;
using OpenCvSharp;
using CvMatType = OpenCvSharp.MatType;
namespace SysaLix.Imaging.OpenCvSharp
{
    public static class MatHelper
    {
        /// <summary>
        /// Create a MatAdapter object from specified Mat.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="disposeSrc"></param>
        /// <returns></returns>
        public static MatAdapter CreateAdapter(this Mat mat, bool disposeSrc = false) => new MatAdapter(mat, disposeSrc);

        /// <summary>
        /// The Mat gets rows = Height and columns = Width. It is wrapped without ownership so the
        /// source can copy straight into its buffer. If copying throws, the new Mat is disposed and
        /// the exception passes on.
        /// </summary>
        public static Mat ToMat(this IBitmapSource data)
        {
            var matType = GetMatType(data.PixelFormat);
            Mat mat = null;
            try
            {
                mat = new Mat(data.Height, data.Width, matType);
                var wrapper = mat.CreateAdapter();
                data.CopyPixelsTo(wrapper);
                return mat;
            }
            catch
            {
                mat?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 建立一个与原始数据相同的Mat
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Mat AsMat(this IBitmapData data)
        {
            // Mat.FromPixelData builds a header over Scan0 with the given stride and copies
            // nothing. Changes to the Mat therefore change data, and the Mat must not be used
            // after data is disposed.
            var matType = GetMatType(data.PixelFormat);
            return Mat.FromPixelData(data.Height, data.Width, matType,
                data.Scan0, data.Stride);
        }

        /// <summary>
        /// The adapter is disposed after the callback, but the Mat is not, since the adapter does
        /// not own it. A null action does nothing.
        /// </summary>
        public static void Action(this Mat mat, Action<MatAdapter> action)
        {
            using var matAdapter = mat.CreateAdapter();
            action?.Invoke(matAdapter);
        }

        /// <summary>
        /// Unlike the MatType overload below, this one has no mapping for 32-bit float, which
        /// yields Unspecified.
        /// </summary>
        public static KnownFormat GetPixelFormat(this Mat mat)
        {
            var matType = mat.Type();
            if (matType == CvMatType.CV_8UC1)
            {
                return KnownFormat.Gray;
            }

            if (matType == CvMatType.CV_16UC1)
            {
                return KnownFormat.Gray16;
            }

            if (matType == CvMatType.CV_8UC3)
            {
                return KnownFormat.BGR;
            }

            if (matType == CvMatType.CV_8UC4)
            {
                return KnownFormat.BGRA;
            }

            return KnownFormat.Unspecified;
        }


        public static PixelFormatInfo GetPixelFormat(this CvMatType type)
        {
            if (type == CvMatType.CV_8UC1)
            {
                return PixelFormatInfo.Gray_8U;
            }

            if (type == CvMatType.CV_8UC3)
            {
                return PixelFormatInfo.BGR_8U;
            }

            if (type == CvMatType.CV_8UC4)
            {
                return PixelFormatInfo.BGRA_8U;
            }

            if(type == CvMatType.CV_32FC1)
            {
                return PixelFormatInfo.Gray_32F;
            }

            if(type == CvMatType.CV_16UC1)
            {
                return PixelFormatInfo.Gray_16U;
            }

            return PixelFormatInfo.NotSupported;
        }

        public static CvMatType GetMatType(this PixelFormatInfo type)
        {
            // Depth picks the element type and Channels the count, so CV_8U with 3 channels gives
            // CV_8UC3. A signed 8-bit format maps here, but GetPixelFormat then returns
            // NotSupported, so MatAdapter rejects it.
            switch (type.Depth)
            {
                case KnownDepth.CV_8U:
                    return CvMatType.CV_8UC(type.Channels);
                case KnownDepth.CV_8S:
                    return CvMatType.CV_8SC(type.Channels);
                case KnownDepth.CV_16U:
                    return CvMatType.CV_16UC(type.Channels);
                case KnownDepth.CV_16S:
                    return CvMatType.CV_16SC(type.Channels);
                case KnownDepth.CV_32S:
                    return CvMatType.CV_32SC(type.Channels);
                case KnownDepth.CV_32F:
                    return CvMatType.CV_32FC(type.Channels);
                default:
                    return CvMatType.CV_USRTYPE1;
            }
        }
    }
}
