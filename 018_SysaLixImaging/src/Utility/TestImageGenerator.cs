using SysaLix.Imaging.Color;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Utility
{
    /// <summary>
    /// Produces a vertical hue gradient: each row has a single colour whose hue depends on its row
    /// relative to the full height.
    /// </summary>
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
                // Hue runs from 0 at the top row toward 1 at the bottom.
                var color = HSBHelper.HSBtoRGB((float)y / Height, 1, 1);

                // The span is taken with no row position, so every row is filled into the same
                // place in target.
                target.GetSpan<BGRA_8U>(thisRect.Width).Fill(color);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
