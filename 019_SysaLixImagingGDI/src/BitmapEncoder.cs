/*
 * Writes an image as BMP through GDI+ and reports which pixel formats that path accepts. Encode
 * turns the source into a GDI+ bitmap and lets Bitmap.Save write the BMP bytes, while
 * IsPixelFormatSupported names the formats that can become such a bitmap.
 */
using System.Drawing.Imaging;
using System.IO;

namespace SysaLix.Imaging.GDI
{
    public class BitmapEncoder : IEncoder
    {
        /// <summary>
        /// The class holds no fields, so one shared instance serves every caller.
        /// </summary>
        public static BitmapEncoder Instance { get; } = new BitmapEncoder();

        public void Encode(IBitmapSource source, Stream outputStream)
        {
            switch (source)
            {
                // Pixel data in memory is wrapped by AsBitmap, which shares that memory instead of
                // copying it and throws ImageException when the stride is not 4-byte aligned.
                case IBitmapData data:
                    using (var dst = data.AsBitmap())
                        dst.Save(outputStream, ImageFormat.Bmp);
                    break;
                // Any other source is copied into a new bitmap.
                default:
                    using (var dst = BitmapHelper.ToBitmap(source))
                        dst.Save(outputStream, ImageFormat.Bmp);
                    break;
            }
        }

        /// <summary>
        /// Determine whether the received pixel format could be encoded to bmp format.
        /// </summary>
        /// <param name="formatInfo"></param>
        /// <returns></returns>
        public bool IsPixelFormatSupported(PixelFormatInfo formatInfo)
        {
            if (!formatInfo.IsKnownFormat()) return false;
            switch ((KnownFormat)formatInfo)
            {
                // These three are the formats that GetGDIFormat maps to an 8-bit indexed, 32-bit
                // or 24-bit GDI+ format; Gray_16U is not accepted.
                case KnownFormat.Gray_8U:
                case KnownFormat.BGRA_8U:
                case KnownFormat.BGR_8U:
                    return true;
            }
            return false;
        }
    }
}
