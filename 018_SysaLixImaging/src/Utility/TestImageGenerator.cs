/*
 * Serves a synthetic BGRA_8U image without holding any pixel memory. Each requested row is
 * computed on demand as one solid color whose first HSB argument runs from 0 toward 1 down the
 * image.
 */
using SysaLix.Imaging.Color;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Utility
{
    public sealed class TestImageGenerator : IBitmapSource
    {
        public int Width { get; }
        public int Height { get; }

        public PixelFormatInfo PixelFormat { get; }

        public bool IsDisposed { get; private set; }

        public int BytesPerPixel { get; private set; }

        public TestImageGenerator(int width, int height)
        {
            Width = width;
            Height = height;
            PixelFormat = PixelFormatInfo.BGRA_8U;
            BytesPerPixel = PixelFormat.BytesPerPixel;
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target)
        {
            for (int y = thisRect.T; y < thisRect.B; y++)
            {
                // With Height 100, row 50 uses 0.5; the other two arguments stay at 1.
                var color = HSBHelper.HSBtoRGB((float)y / Height, 1, 1);

                // Each source row goes to its own row of target, counted from target.Y.
                target.GetSpan<BGRA_8U>(0, y - thisRect.T, thisRect.Width).Fill(color);
            }
        }

        public void Dispose()
        {
            // Only marks the instance as disposed; there is no buffer to release.
            IsDisposed = true;
        }
    }
}
