/*
 * Turns CopySrc and CopyDst descriptions into typed spans over one row of pixels, each starting at
 * the descriptor's X, Y origin.
 */
using System;

namespace SysaLix.Imaging
{
    public static class CopyDstExt
    {
        public static unsafe Span<T> GetSpan<T>(this ref CopySrc src) where T : unmanaged, IPixel
        {
            // The byte offset is Stride·Y plus sizeof(T)·X, with the row product widened to long.
            // Example: stride 400, Y 2, X 3 and a 4-byte T give 800 + 12 = 812.
            return new Span<T>(((byte*)src.Scan0.ToPointer()) + (long)src.Stride * src.Y + sizeof(T) * src.X,
                src.Width);
        }
        public static unsafe Span<T> GetSpan<T>(this ref CopyDst dst, int width) where T : unmanaged, IPixel
        {
            return new Span<T>(((byte*)dst.Scan0.ToPointer()) + (long)dst.Stride * dst.Y + sizeof(T) * dst.X,
                width);
        }

        public static unsafe Span<T> GetSpan<T>(this ref CopyDst dst, int offsetX, int offsetY, int width) where T : unmanaged, IPixel
        {
            // offsetX and offsetY are added to the descriptor's origin before the byte offset is
            // computed.
            return new Span<T>(((byte*)dst.Scan0.ToPointer()) + (long)dst.Stride * (dst.Y + offsetY) + sizeof(T)*(dst.X + offsetX),
                width);
        }
    }
}
