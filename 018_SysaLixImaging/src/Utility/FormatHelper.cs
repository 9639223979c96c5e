/*
 * Describes pixel depths by bit size, value range, signedness and bytes per pixel, and computes
 * buffer addresses from stride, pixel size and coordinates. The depth lookups return 0 for any
 * depth they do not list instead of throwing, so callers must read 0 as unsupported. The address
 * helpers widen stride * y to long before adding the column offset.
 */
using System;
using System.Numerics;

namespace SysaLix.Imaging.Utility
{
    public static class FormatHelper
    {
        public static int GetDepth(this KnownDepth depth)
        {
            switch (depth)
            {
                case KnownDepth.Depth8U: return 8;
                case KnownDepth.Depth8S: return 8;
                case KnownDepth.Depth16U: return 16;
                case KnownDepth.Depth16S: return 16;
                case KnownDepth.Depth32S: return 32;
                case KnownDepth.Depth32F: return 32;
                default:
                    return 0;//UN sup;
            }
        }

        public static float GetMaxValue(this KnownDepth depth)
        {
            switch (depth)
            {
                case KnownDepth.Depth8U: return 255;
                case KnownDepth.Depth8S: return 127;
                case KnownDepth.Depth16U: return 65535;
                case KnownDepth.Depth16S: return 32767;
                // int.MaxValue is not exactly representable as a float and becomes 2147483648
                // here.
                case KnownDepth.Depth32S: return int.MaxValue;
                case KnownDepth.Depth32F: return float.MaxValue;//* $Max flaot str is : 3.4028235E+38
                default:
                    return 0;
            }
        }

        public static bool IsSigned(this KnownDepth depth)
        {
            // Only Depth8U and Depth16U count as unsigned; every other value, including Depth32F
            // and any unlisted depth, is reported as signed.
            return depth == KnownDepth.Depth8U || depth == KnownDepth.Depth16U ? false : true;
        }

        /// <summary>
        /// Channel count times bytes per channel; for example, Depth16U with 3 channels gives 6.
        /// </summary>
        public static int GetBytesPerPixel(this KnownDepth depth, int channels)
        {
            switch (depth)
            {
                case KnownDepth.Depth8U: return channels;
                case KnownDepth.Depth8S: return channels;
                case KnownDepth.Depth16U: return channels * 2;
                case KnownDepth.Depth16S: return channels * 2;
                case KnownDepth.Depth32S: return channels * 4;
                case KnownDepth.Depth32F: return channels * 4;
                default:
                    return 0;
            }
        }

        public static int GetBytesPerPixel(PixelFormatInfo formatInfo)
        {
            return (formatInfo.BytesPerPixel);
        }

        public static long GetOffset(int bytesPerPixel, int stride, int positionX, int positionY)
        {
            // With stride 4000, bytesPerPixel 4, x 10 and y 2, this gives 4000 * 2 + 40 = 8040.
            long offset = (long)stride * positionY + bytesPerPixel * positionX;
            return offset;
        }

       
        public static bool IsContinuous(PixelFormatInfo formatInfo, int width, int stride)
        {
            // A negative stride means the rows run backward in memory, and such a layout is never
            // treated as continuous.
            if (stride < 0)
                return false;
            // True only when rows carry no padding: a width of 3 at 3 bytes per pixel gives 9, so
            // a stride of 12 is not continuous.
            return formatInfo.BytesPerPixel * width == stride;
        }

        public static float GetMinValue(this KnownDepth depth)
        {
            switch (depth)
            {
                case KnownDepth.Depth8U: return 0;
                case KnownDepth.Depth8S: return -128;
                case KnownDepth.Depth16U: return 0;
                case KnownDepth.Depth16S: return -32768;
                // int.MinValue is -2^31 and converts to float exactly.
                case KnownDepth.Depth32S: return int.MinValue;
                case KnownDepth.Depth32F: return float.MinValue; //$flaot min str is :-3.4028235E+38
                default:
                    return 0; //UN sup;
            }
        }

        public static long GetDataLength(int stride, int height)
        {
            return (long)stride * height;
        }

        public static unsafe byte* GetPixelPointer(IntPtr scan0, int stride, int bytesPerPixel, int x, int y)
        {
            return (byte*)scan0.ToPointer() + (long)stride * y + bytesPerPixel * x;
        }

        public static unsafe Span<T> GetSpan<T>(IntPtr scan0, int stride, int x, int y, int width) where T : unmanaged, IPixel
        {
            // The span starts at pixel (x, y) and covers width elements of T. No bounds are
            // checked, and the span is valid only while the memory behind scan0 stays allocated.
            return new Span<T>((byte*)scan0.ToPointer() + (long)stride * y + sizeof(T) * x, width);
        }
    }
}
