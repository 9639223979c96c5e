/*
 * Describes a copy destination: a typed pixel pointer, a row stride, and the X/Y position where
 * copied pixels land.
 */
using System.Diagnostics;

namespace SysaLix.Imaging.Generics
{
    public readonly struct CopyDst<TPixel> where TPixel : unmanaged, IPixel
    {
        public readonly unsafe TPixel* Scan0;
        public readonly int Stride;
        public readonly int X;
        public readonly int Y;

        [DebuggerStepThrough]
        public unsafe CopyDst(TPixel* scan0, int stride, int x, int y)
        {
            Scan0 = scan0;
            Stride = stride;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Puts the destination origin at the buffer's top-left (0, 0).
        /// </summary>
        [DebuggerStepThrough]
        public unsafe CopyDst(TPixel* scan0, int stride)
        {
            Scan0 = scan0;
            Stride = stride;
            X = 0;
            Y = 0;
        }
    }
}
