/*
 * Describe the two sides of a pixel copy as raw pointers plus stride and offsets: CopySrc gives
 * the source rectangle and its pixel size, and CopyDst gives where that rectangle's top-left pixel
 * lands. Neither struct allocates or frees memory. IsContinues tells a copier whether rows lie
 * back to back with no padding, and GetScan0 turns the source offsets into the address of the
 * first pixel to read.
 */
using System;
using System.Diagnostics;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 像素复制的目标：Scan0 处的内存，行跨度 Stride，从 (X, Y) 像素开始写入
    /// </summary>
    public readonly struct CopyDst
    {
        /// <summary>
        /// CopyDst has no pixel size; callers such as the converters turn X into bytes with a
        /// separate format's BytesPerPixel.
        /// </summary>
        public readonly IntPtr Scan0;
        public readonly int Stride;
        public readonly int X;
        public readonly int Y;

        [DebuggerStepThrough]
        public CopyDst(IntPtr scan0, int stride, int x, int y)
        {
            Scan0 = scan0;
            Stride = stride;
            X = x;
            Y = y;
        }

        [DebuggerStepThrough]
        public CopyDst(IntPtr scan0, int stride) : this(scan0, stride, 0, 0)
        {
        }

        [DebuggerStepThrough]
        public unsafe CopyDst(void* scan0, int stride) : this(new IntPtr(scan0), stride, 0, 0)
        {
        }

        /// <summary>
        /// 源和目标都是从首列开始、行跨度相同且无行尾填充的连续块，可以整块复制
        /// </summary>
        public bool IsContinues(CopySrc src)
        {
            // A 100-pixel, 4-byte source with Stride 400 at X 0 and a target at (0, 0) with Stride
            // 400 qualifies; a Stride of 404 on either side does not.
            return X == 0 && Y == 0 && src.X == 0
                   && Stride == src.Stride
                   && src.Stride == src.Width * src.BytesPerPixel;
        }
    }

    /// <summary>
    /// 像素复制的来源：Scan0 处内存中位于 (X, Y) 的 Width x Height 区域
    /// </summary>
    public struct CopySrc
    {
        public readonly IntPtr Scan0;
        public readonly int Stride;
        public readonly int X;
        public readonly int Y;
        public readonly int Width;
        public readonly int Height;
        public readonly int BytesPerPixel;

        [DebuggerStepThrough]
        public CopySrc(IntPtr scan0, int stride, int x, int y, int width, int height, int bytesPerPixel)
        {
            Scan0 = scan0;
            Stride = stride;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            BytesPerPixel = bytesPerPixel;
        }

        [DebuggerStepThrough]
        public CopySrc(IntPtr scan0, int stride, int width, int height, int bytesPerPixel)
            : this(scan0, stride, 0, 0, width, height, bytesPerPixel)
        {
        }

        [DebuggerStepThrough]
        public CopySrc(IBitmapData data)
            : this(data.Scan0, data.Stride, 0, 0, data.Width, data.Height, data.BytesPerPixel)
        {
        }

        /// <summary>
        /// 区域左上角像素的地址
        /// </summary>
        public unsafe IntPtr GetScan0()
        {
            // Offsets are widened to long before multiplying; Stride 400, Y 2, X 3 and 4 bytes per
            // pixel give Scan0 + 812.
            return new IntPtr((byte*)Scan0.ToPointer() + (long)Stride * Y + (long)X * BytesPerPixel);
        }
    }
}
