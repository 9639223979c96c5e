/*
 * Builds short text such as "640x480,Format24bppRgb" for showing images in a debugger, or
 * ">>>Disposed<<<" when the image has been disposed.
 */
using DstBitmap = System.Drawing.Imaging.BitmapData;
using SrcBitmap = System.Drawing.Bitmap;

namespace SysaLix.Imaging.GDI.Diagnostics
{
    public static class DebugDisplayHelper
    {
        public static string GetDebugDisplayText(this SrcBitmap image)
        {
            // A disposed GDI+ object can throw when its properties are read, so any exception
            // yields the disposed marker.
            try
            {
                return $"{image.Width}x{image.Height},{image.PixelFormat}";
            }
            catch
            {
                return ">>>Disposed<<<";
            }
        }

        public static string GetDebugDisplayText(this DstBitmap image)
        {
            try
            {
                return $"{image.Width}x{image.Height},{image.PixelFormat}";
            }
            catch
            {
                return ">>>Disposed<<<";
            }
        }

        /// <summary>
        /// Library images report disposal through IsDisposed, so no exception handling is needed.
        /// </summary>
        public static string GetDebugDisplayText(this IBitmapSource image)
        {
            if (image.IsDisposed) return ">>>Disposed<<<";
            return $"{image.Width}x{image.Height},{image.PixelFormat}";
        }

        /// <summary>
        /// The generic form behaves the same for typed images.
        /// </summary>
        public static string GetDebugDisplayText<TPixel>(this Generics.IBitmapSource<TPixel> image) where TPixel : unmanaged, IPixel
        {
            if (image.IsDisposed) return ">>>Disposed<<<";
            return $"{image.Width}x{image.Height},{image.PixelFormat}";
        }
    }
}
