/*
 * Maps the library's pixel formats to GDI+ pixel formats and back. The four pairs match in both
 * directions: Gray_8U with 8-bit indexed, Gray_16U with 16-bit grayscale, BGR_8U with 24-bit RGB
 * and BGRA_8U with 32-bit ARGB. Any other format maps to Undefined or NotSupported.
 */
using System.Drawing;
using SrcBitmap = System.Drawing.Bitmap;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using DstBitmap = System.Drawing.Imaging.BitmapData;

namespace SysaLix.Imaging.GDI
{
    public static class FormatOperations
    {
        public static PixelFormat GetGDIFormat(this IBitmapSource src) => GetGDIFormat(src.PixelFormat);

        public static PixelFormat GetGDIFormat(this PixelFormatInfo formatInfo)
        {
            switch ((KnownFormat)formatInfo)
            {
                case KnownFormat.Gray_8U:
                    return PixelFormat.Format8bppIndexed;
                case KnownFormat.Gray_16U:
                    return PixelFormat.Format16bppGrayScale;
                // GDI+ stores 24-bit RGB pixels in memory as blue, green, red, which is the BGR_8U
                // byte order.
                case KnownFormat.BGR_8U:
                    return PixelFormat.Format24bppRgb;
                case KnownFormat.BGRA_8U:
                    return PixelFormat.Format32bppArgb;
                default:
                    return PixelFormat.Undefined;
            }
        }

        public static PixelFormatInfo GetFormat(this Image image) => image.PixelFormat.ToFormatInfo();

        public static PixelFormatInfo GetFormat(this DstBitmap image) => image.PixelFormat.ToFormatInfo();

        public static PixelFormatInfo ToFormatInfo(this PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                // An 8-bit indexed bitmap is read as gray, whatever its palette holds.
                case PixelFormat.Format8bppIndexed:
                    return PixelFormatInfo.Gray_8U;
                case PixelFormat.Format16bppGrayScale:
                    return PixelFormatInfo.Gray_16U;
                case PixelFormat.Format24bppRgb:
                    return PixelFormatInfo.BGR_8U;
                case PixelFormat.Format32bppArgb:
                    return PixelFormatInfo.BGRA_8U;
                // Callers such as the adapters throw NotSupportedException on this value.
                default:
                    return PixelFormatInfo.NotSupported;
            }
        }
    }
}
