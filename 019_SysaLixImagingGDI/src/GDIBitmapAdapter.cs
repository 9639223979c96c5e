/*
 * Exposes a GDI+ bitmap's pixels as IBitmapData. The constructor locks the whole bitmap for read
 * and write in its own pixel format, and Dispose unlocks it. BitmapDataCore holds the locked
 * pointer, size, stride and format and does the copying. While an adapter is alive the bitmap
 * cannot be saved, have its palette set or be locked again, so adapters are kept in using blocks.
 */
using System.Drawing;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SysaLix.Imaging.GDI
{
    using Color = System.Drawing.Color;

    public sealed class GDIBitmapAdapter : IBitmapData
    {
        private readonly BitmapDataCore _bitmapDataCore;
        private readonly System.Drawing.Imaging.BitmapData _bitmapData;

        public System.Drawing.Bitmap Source { get; }

        public nint Scan0 => _bitmapDataCore.Scan0;
        public int Width => _bitmapDataCore.Width;
        public int Height => _bitmapDataCore.Height;
        public int Stride => _bitmapDataCore.Stride;
        public PixelFormatInfo PixelFormat => _bitmapDataCore.PixelFormat;

        public bool IsDisposed => _bitmapDataCore.IsDisposed;

        public int BytesPerPixel => _bitmapDataCore.BytesPerPixel;

        public GDIBitmapAdapter(System.Drawing.Bitmap bmp)
        {
            Source = bmp;
            // The format is checked before LockBits, so an unsupported bitmap throws without being
            // left locked.
            if (bmp.GetFormat() == PixelFormatInfo.NotSupported) throw new System.NotSupportedException($"{bmp.PixelFormat} is not supported.");
            _bitmapData = Source.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, Source.PixelFormat);
            _bitmapDataCore = new BitmapDataCore(_bitmapData.Scan0, _bitmapData.Width, _bitmapData.Height, _bitmapData.Stride,
                bmp.GetFormat());
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => _bitmapDataCore.CopyPixelsTo(thisRect, target);

        public void SetGray8Palette()
        {
            var pal = Source.Palette;
            for (int i = 0; i < pal.Entries.Length; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }
            Source.Palette = pal;
        }

        public void Dispose()
        {
            // IsDisposed comes from the core, so once the core reports disposed, a second call
            // does not unlock again.
            if (IsDisposed) return;
            if (_bitmapData != null)
                Source.UnlockBits(_bitmapData);
            _bitmapDataCore?.Dispose();
        }
    }
}
