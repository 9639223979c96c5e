/*
 * Converts GDI+ pixels into a BitmapData of another pixel format. Each call wraps the GDI+ bitmap
 * or locked data in an adapter. If the format already matches, the pixels are copied as they are;
 * otherwise they go to a BitmapConverter and that converter's output is cloned.
 */
using System.Drawing.Imaging;

namespace SysaLix.Imaging.GDI
{
    public static class ConverterExt
    {
        public static BitmapData Convert(this System.Drawing.Bitmap bmp, PixelFormatInfo dstFormat)
        {
            using (var src = bmp.CreateAdapter())
            {
                // Same format: a plain aligned copy, without building a converter.
                if (src.PixelFormat == dstFormat)
                {
                    return src.CloneData(true);
                }

                // The converter reads the locked source, so it is disposed, and its result cloned,
                // before the adapter unlocks.
                using (var converter = new BitmapConverter(src, dstFormat))
                {
                    return converter.CloneData(true);
                }
            }
        }
        
        /// <summary>
        /// Works on data the caller has already locked; the adapter around it does not unlock it,
        /// so the caller still calls UnlockBits.
        /// </summary>
        public static BitmapData Convert(this System.Drawing.Imaging.BitmapData bmp, PixelFormatInfo dstFormat)
        {
            using (var src = bmp.CreateAdapter())
            {
                if (src.PixelFormat == dstFormat)
                {
                    return src.CloneData(true);
                }

                using (var converter = new BitmapConverter(src, dstFormat))
                {
                    return converter.CloneData(true);
                }
            }
        }
        
        public static BitmapConverter CreateConverter(this System.Drawing.Bitmap bmp, PixelFormatInfo targetFormat)
        {
            using (var src = bmp.CreateAdapter())
                return new BitmapConverter(src, targetFormat);
        }

        /// <summary>
        /// The given IBitmapDataConverter is handed to the BitmapConverter along with the source.
        /// </summary>
        public static BitmapConverter CreateConverter(this System.Drawing.Bitmap bmp, PixelFormatInfo targetFormat,
            IBitmapDataConverter converter)
        {
            using (var src = bmp.CreateAdapter())
                return new BitmapConverter(src, targetFormat, converter);
        }

        public static BitmapConverter CreateConverter(this System.Drawing.Imaging.BitmapData bmp, PixelFormatInfo targetFormat)
        {
            using (var src = bmp.CreateAdapter())
                return new BitmapConverter(src, targetFormat);
        }

        public static BitmapConverter CreateConverter(this System.Drawing.Imaging.BitmapData bmp, PixelFormatInfo targetFormat,
            IBitmapDataConverter converter)
        {
            using (var src = bmp.CreateAdapter())
                return new BitmapConverter(src, targetFormat, converter);
        }
    }
}
