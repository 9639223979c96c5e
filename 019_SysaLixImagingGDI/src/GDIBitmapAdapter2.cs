/*
 * Exposes a GDI+ BitmapData that the caller has already locked as IBitmapData, reading its
 * pointer, size, stride and format. It never locks or unlocks: Dispose releases only the
 * BitmapDataCore, so the caller must keep the bitmap locked while the adapter is in use and unlock
 * it afterwards.
 */
using System.Drawing.Imaging;

namespace SysaLix.Imaging.GDI
{
    public sealed class GDIBitmapAdapter2 : IBitmapData
    {
        private readonly BitmapDataCore _bitmapDataCore;
        
        public System.Drawing.Imaging.BitmapData Source { get; }
        public nint Scan0 => _bitmapDataCore.Scan0;
        public int Width => _bitmapDataCore.Width;
        public int Height => _bitmapDataCore.Height;
        public int Stride => _bitmapDataCore.Stride;
        public PixelFormatInfo PixelFormat => _bitmapDataCore.PixelFormat;

        public bool IsDisposed => _bitmapDataCore.IsDisposed;

        public int BytesPerPixel => _bitmapDataCore.BytesPerPixel;
        
        public GDIBitmapAdapter2(System.Drawing.Imaging.BitmapData bmp)
        {
            Source = bmp;
            // Unsupported formats throw before any core is built.
            if (bmp.GetFormat() == PixelFormatInfo.NotSupported) throw new System.NotSupportedException($"{bmp.PixelFormat} is not supported.");
            _bitmapDataCore = new BitmapDataCore(Source.Scan0, Source.Width, Source.Height, Source.Stride,
                bmp.GetFormat());
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => _bitmapDataCore.CopyPixelsTo(thisRect, target);

        public void Dispose()
        {
            _bitmapDataCore?.Dispose();
        }
    }
}
