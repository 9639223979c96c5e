/*
 * Copies pixel rectangles and single rows between raw image buffers through
 * MemoryHelper.UnsafeCopyBytes. Source and destination positions come from their X, Y and Stride,
 * and each row offset is computed in long. No method checks bounds, so every addressed row must
 * exist in both buffers.
 */
using System.Runtime.CompilerServices;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Utility
{
    public unsafe static class BitmapDataCopy
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Obsolete("Use CopyPixels(CopySrc src0, CopyDst dst0)")]
        public static void CopyPixels(CopySrc src0, CopyDst dst0, int bytesPerPixel)
        {
            // The bytesPerPixel argument is ignored; the pixel size is taken from src0.
            CopyPixels(src0, dst0);
        }

        /// <summary>
        /// Copy image
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyPixels(CopySrc src0, CopyDst dst0)
        {
            // When IsContinues holds, the whole block of Stride * Height bytes is copied in one
            // call instead of row by row.
            if (dst0.IsContinues(src0))
            {
                long dataLength = (long)src0.Stride * src0.Height;

                MemoryHelper.UnsafeCopyBytes(
                    (byte*)src0.GetScan0().ToPointer(),
                    (byte*)dst0.Scan0.ToPointer(),
                    dataLength);
            }
            else
            {
                byte* pSrc = (byte*)src0.Scan0.ToPointer();
                byte* pDst = (byte*)dst0.Scan0.ToPointer();

                int bytesPerPixel = src0.BytesPerPixel;

                int copyBytesWidth = src0.Width * bytesPerPixel;

                for (int y = 0; y < src0.Height; y++)
                {
                    // Row start = Scan0 + Stride * (Y + row) + X * bytesPerPixel. With a stride of
                    // 100,000 and row 30,000, the product is 3,000,000,000, which exceeds int and
                    // is why it is widened to long.
                    byte* pSrcLine = pSrc + (long)src0.Stride * (src0.Y + y) + src0.X * bytesPerPixel;
                    byte* pDstLine = pDst + (long)dst0.Stride * (dst0.Y + y) + dst0.X * bytesPerPixel;
                    MemoryHelper.UnsafeCopyBytes(pSrcLine, pDstLine, copyBytesWidth);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyPixels<TPixel>(CopySrc<TPixel> src0, CopyDst<TPixel> dst0, int bytesPerPixel)
            where TPixel : unmanaged, IPixel
        {
            byte* pSrc = (byte*)src0.Scan0;
            byte* pDst = (byte*)dst0.Scan0;

            // The row length comes from sizeof(TPixel), while the X offsets below use the passed
            // bytesPerPixel.
            int copyBytesWidth = src0.Width * sizeof(TPixel);

            for (int i = 0; i < src0.Height; i++)
            {
                byte* pSrcLine = pSrc + (long)src0.Stride * (src0.Y + i) + src0.X * bytesPerPixel;
                byte* pDstLine = pDst + (long)dst0.Stride * (dst0.Y + i) + dst0.X * bytesPerPixel;
                MemoryHelper.UnsafeCopyBytes(pSrcLine, pDstLine, copyBytesWidth);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyLineTo(this IBitmapData src, int line, System.IntPtr dst)
        {
            // Copies Width * BytesPerPixel bytes of the given row to dst, leaving out any row
            // padding; dst must hold at least that many bytes.
            MemoryHelper.UnsafeCopyBytes((byte*)((System.IntPtr)src.Scan0).ToPointer() + (long)src.Stride * line, (byte*)dst.ToPointer(), src.Width * src.BytesPerPixel);
        }
    }
}
