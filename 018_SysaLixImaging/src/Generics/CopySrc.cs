/*
 * Describes a copy source region: a typed pixel pointer and row stride plus the rectangle (X, Y,
 * Width, Height) to read. A CopyDst supplies only a position, so the size of a copy comes from
 * this struct.
 */
using System.Diagnostics;

namespace SysaLix.Imaging.Generics
{
    public readonly struct CopySrc<TPixel> where TPixel : unmanaged, IPixel
    {
        public readonly unsafe TPixel* Scan0;
        public readonly int Stride;
        public readonly int X;
        public readonly int Y;
        public readonly int Width;
        public readonly int Height;

        [DebuggerStepThrough]
        public unsafe CopySrc(TPixel* scan0, int stride, int x, int y, int width, int height)
        {
            Scan0 = scan0;
            Stride = stride;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        [DebuggerStepThrough]
        public unsafe CopySrc(TPixel* scan0, int stride, int width, int height)
        {
            Scan0 = scan0;
            Stride = stride;
            X = 0;
            Y = 0;
            Width = width;
            Height = height;
        }

        [DebuggerStepThrough]
        public unsafe CopySrc(IBitmapData<TPixel> bitmapData)
        {
            // Covers the whole bitmap. Scan0 is the bitmap's own start pointer, reinterpreted as
            // TPixel.
            Scan0 = (TPixel*)bitmapData.Scan0;
            Stride = bitmapData.Stride;
            Width = bitmapData.Width;
            Height = bitmapData.Height;
            X = 0;
            Y = 0;
        }

        [DebuggerStepThrough]
        public unsafe CopySrc(IBitmapData<TPixel> bitmapData, Rect rect)
        {
            // Keeps the bitmap's start pointer and records the rectangle's offset in X/Y instead
            // of moving Scan0. Users must apply the offset with Stride themselves. The rectangle
            // is not checked against the bitmap's bounds.
            Scan0 = (TPixel*)bitmapData.Scan0;
            Stride = bitmapData.Stride;
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }
    }
}
