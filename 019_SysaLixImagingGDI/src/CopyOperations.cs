/*
 * Copies a GDI+ bitmap's pixels into raw memory or into another IBitmapData. Each call locks the
 * whole bitmap through an adapter and describes the destination as a CopyDst of pointer, stride
 * and optional offset. The bitmap is unlocked when the copy returns.
 */
using System;
using System.Drawing.Imaging;

namespace SysaLix.Imaging.GDI
{
    public static class CopyOperations
    {
        /// <summary>
        /// Only the pointer and stride reach the copy, so the caller must make sure the memory
        /// behind dst holds the bitmap's pixel layout and has room for every row.
        /// </summary>
        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IntPtr dst, int dstStride)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(0, 0, adapter.Width, adapter.Height), new CopyDst(dst, dstStride));
            }
        }

        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IntPtr dst, int dstStride, int dstX, int dstY)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(0, 0, adapter.Width, adapter.Height),
                    new CopyDst(dst, dstStride, dstX, dstY));
            }
        }
        
        /// <summary>
        /// Only dst's Scan0 and Stride are passed, not its size or format; the caller must make
        /// sure they match the bitmap.
        /// </summary>
        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IBitmapData dst)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(0, 0, adapter.Width, adapter.Height), new CopyDst(dst.Scan0, dst.Stride));
            }
        }

        /// <summary>
        /// dstX and dstY place the bitmap's top-left pixel in dst.
        /// </summary>
        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IBitmapData dst, int dstX, int dstY)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(0, 0, adapter.Width, adapter.Height),
                    new CopyDst(dst.Scan0, dst.Stride, dstX, dstY));
            }
        }

        /// <summary>
        /// Copies the region that starts at (srcX, srcY) and is width by height pixels.
        /// </summary>
        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IBitmapData dst, int srcX, int srcY, int width,
            int height)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(srcX, srcY, width, height), new CopyDst(dst.Scan0, dst.Stride));
            }
        }

        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IBitmapData dst, Rect srcRect)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(srcRect, new CopyDst(dst.Scan0, dst.Stride));
            }
        }

        public static void CopyPixelsTo(this System.Drawing.Bitmap bmp, IBitmapData dst, Rect srcRect, int dstX,
            int dstY)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(srcRect, new CopyDst(dst.Scan0, dst.Stride, dstX, dstY));
            }
        }

        /// <summary>
        /// Copies one row into a packed buffer whose stride is width times bytes per pixel; for a
        /// 640-pixel 24-bit row that is 640 * 3 = 1920 bytes. DebuggerStepThrough makes the
        /// debugger step over it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static void CopyLinePixelsTo(this System.Drawing.Bitmap bmp, IntPtr dst, int line)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(0, line, adapter.Width, 1),
                    new CopyDst(dst, adapter.Width * adapter.BytesPerPixel));
            }
        }

        /// <summary>
        /// Reads row line starting at column offsetX.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static void CopyLinePixelsTo(this System.Drawing.Bitmap bmp, IntPtr dst, int line, int offsetX)
        {
            using (var adapter = bmp.CreateAdapter())
            {
                adapter.CopyPixelsTo(new Rect(offsetX, line, adapter.Width, 1),
                    new CopyDst(dst, adapter.Width * adapter.BytesPerPixel));
            }
        }
    }
}
