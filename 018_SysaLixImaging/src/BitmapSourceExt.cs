/*
 * Convenience overloads that reduce whole-image, single-row and sub-rectangle copies to two core
 * calls. Reading goes through IBitmapSource.CopyPixelsTo(Rect, CopyDst) and writing through
 * IMutableBitmapSource.UpdateFrom(CopySrc, x, y). A destination given as IBitmapData contributes
 * only its Scan0 and Stride. UpdateFrom between two bitmap sources has two paths: it either clones
 * the region into one buffer or streams it row by row through a one-row scratch buffer.
 */
using System;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging
{
    public static class BitmapSourceExt
    {
        #region CopyTo

        #region CopyTo(IBitmapData)
        /// <summary>
        /// 将当前位图的所有像素数据复制到指定的dst内存地址指向的内存中。
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst">目的数据头指针</param>
        /// <param name="dstStride">目的数据跨度</param>
        public static void CopyPixelsTo(this IBitmapSource src, IntPtr dst, int dstStride)
        {
            // The whole image is copied, so dst must hold src.Height rows of dstStride bytes each.
            src.CopyPixelsTo(new Rect(0, 0, src.Width, src.Height), new CopyDst(dst, dstStride));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IntPtr dst, int dstStride, int dstX, int dstY)
        {
            src.CopyPixelsTo(new Rect(0, 0, src.Width, src.Height), new CopyDst(dst, dstStride, dstX, dstY));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IBitmapData dst)
        {
            // Only the destination's pointer and stride are used; its size and format are not
            // compared with src.
            src.CopyPixelsTo(new Rect(0, 0, src.Width, src.Height), new CopyDst(dst.Scan0, dst.Stride));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IBitmapData dst, int dstX, int dstY)
        {
            src.CopyPixelsTo(new Rect(0, 0, src.Width, src.Height), new CopyDst(dst.Scan0, dst.Stride, dstX, dstY));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IBitmapData dst, int srcX, int srcY, int width, int height)
        {
            src.CopyPixelsTo(new Rect(srcX, srcY, width, height), new CopyDst(dst.Scan0, dst.Stride));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IBitmapData dst, Rect srcRect)
        {
            src.CopyPixelsTo(srcRect, new CopyDst(dst.Scan0, dst.Stride));
        }

        public static void CopyPixelsTo(this IBitmapSource src, IBitmapData dst, Rect srcRect, int dstX, int dstY)
        {
            src.CopyPixelsTo(srcRect, new CopyDst(dst.Scan0, dst.Stride, dstX, dstY));
        }
        #endregion

        #region CopyLine

        /// <summary>
        /// 将指定行数的数据复制到内容到指定内存地址
        /// </summary>
        /// <param name="src">源图像对象</param>
        /// <param name="srcLineIndex">源图像的行索引</param>
        /// <param name="dst">目的数据头指针</param>
        [System.Diagnostics.DebuggerStepThrough]
        public static void CopyLinePixelsTo(this IBitmapSource src, int srcLineIndex, IntPtr dst)
        {
            // The destination stride is the unpadded row length, e.g. 100 pixels at 3 bytes give
            // 300. With a rectangle height of 1, only that one row is written.
            src.CopyPixelsTo(new Rect(0, srcLineIndex, src.Width, 1), new CopyDst(dst, src.Width * src.BytesPerPixel));
        }

        /// <summary>
        /// 将指定行数的数据复制到指定内存地址
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst">目的数据头指针</param>
        /// <param name="srcLineIndex">源图像的行索引</param>
        /// <param name="offsetX">相对源图像的x偏移量</param>
        public static void CopyLinePixelsTo(this IBitmapSource src, IntPtr dst, int srcLineIndex, int offsetX)
        {
            // Copies from offsetX to the right edge of the row, so dst[0] is the pixel at offsetX.
            src.CopyPixelsTo(new Rect(offsetX, srcLineIndex, src.Width - offsetX, 1), new CopyDst(dst, src.Width * src.BytesPerPixel));
        }
        #endregion

        #endregion


        #region UpdateFrom
        /// <summary>
        /// The copy source is described with this bitmap's own width, height and bytes per pixel,
        /// so the memory at from must hold a full image of that size laid out with the given
        /// stride.
        /// </summary>
        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IntPtr from, int stride, int toThisX = 0, int toThisY = 0)
        {
            bitmapToUpdate.UpdateFrom(new CopySrc(from, stride, bitmapToUpdate.Width, bitmapToUpdate.Height, bitmapToUpdate.BytesPerPixel), toThisX, toThisY);
        }

        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, CopySrc from)
        {
            bitmapToUpdate.UpdateFrom(from, 0, 0);
        }
        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IBitmapData from)
        {
            // Places the whole of from at (0,0) of this bitmap.
            bitmapToUpdate.UpdateFrom(new CopySrc(from), 0, 0);
        }

        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IBitmapData from, Rect toThisRect)
        {
            // The rectangle's size limits the copy and its position sets the destination; reading
            // always starts at (0,0) of from.
            bitmapToUpdate.UpdateFrom(new CopySrc(from.Scan0, from.Stride, 0, 0, toThisRect.Width, toThisRect.Height, from.BytesPerPixel), toThisRect.X, toThisRect.Y);
        }
        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IBitmapData from, Rect fromRect, int toThisX, int toThisY)
        {
            // Here fromRect selects the region inside from, and (toThisX, toThisY) sets where it
            // lands.
            bitmapToUpdate.UpdateFrom(new CopySrc(from.Scan0, from.Stride, fromRect.X, fromRect.Y, fromRect.Width, fromRect.Height, from.BytesPerPixel), toThisX, toThisY);
        }

        public static void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IBitmapSource from, bool useBuffer = false)
        {
            bitmapToUpdate.UpdateFrom(from, new Rect(0, 0, from.Width, from.Height), 0, 0, useBuffer);
        }

        public static unsafe void UpdateFrom(this IMutableBitmapSource bitmapToUpdate, IBitmapSource from, Rect fromRect, int toThisX, int toThisY, bool useBuffer)
        {
            //快速复制法
            if (useBuffer)
            {
                // The buffered path clones fromRect into one aligned BitmapData, so the whole
                // region sits in memory at once and is written in a single call. The using block
                // then frees the clone.
                using (var data = from.CloneData(fromRect, true))
                {
                    bitmapToUpdate.UpdateFrom(new CopySrc(data), toThisX, toThisY);
                }
            }
            else
            {
                // Byte length of one row of the region, e.g. 1920 pixels at 4 bytes give 7680,
                // which takes the stack path.
                var totalBytes = from.BytesPerPixel * fromRect.Width;

                // Rows up to 64 KiB fit on any thread's stack; wider ones use unmanaged memory.
                if (totalBytes <= 64 * 1024)
                {
                    //使用数据内联
                    var p = stackalloc byte[totalBytes];
                    // The scratch buffer's stride equals the row length, since it only ever holds
                    // one row.
                    var dst = new CopyDst(p, totalBytes);
                    // Row i is read from source row fromRect.Y + i and written to destination row
                    // toThisY + i, so only one row is in flight at a time. A height of 0 copies
                    // nothing.
                    for (var i = 0; i < fromRect.Height; i++)
                    {
                        from.CopyPixelsTo(new Rect(fromRect.X, fromRect.Y + i, fromRect.Width, 1), dst);
                        bitmapToUpdate.UpdateFrom(new CopySrc(dst.Scan0, totalBytes, fromRect.Width, 1, bitmapToUpdate.BytesPerPixel), toThisX, toThisY + i);
                    }
                }
                else
                {
                    //采取非托管内存块的方式
                    using (var mem = HGlobalMemory.Alloc(totalBytes))
                    {
                        // The unmanaged row buffer is freed when the using block ends, including
                        // when a copy throws. The loop below does the same work as the stack path.
                        var dst = new CopyDst(mem.Pointer, totalBytes);
                        for (var i = 0; i < fromRect.Height; i++)
                        {
                            from.CopyPixelsTo(new Rect(fromRect.X, fromRect.Y + i, fromRect.Width, 1), dst);
                            bitmapToUpdate.UpdateFrom(new CopySrc(dst.Scan0, totalBytes, fromRect.Width, 1, bitmapToUpdate.BytesPerPixel), toThisX, toThisY + i);
                        }
                    }
                }
            }
        }


        [Obsolete("Use UpdateFrom(IBitmapSource from, Rect fromRect, int toThisX, int toThisY, bool useBuffer) instead")]
        public static void UpdateFrom(this IMutableBitmapSource dst, IBitmapSource from, int fromX, int fromY, int width, int height, int dstX, int dstY,  bool useBuffer = false)
        {
            // Packs the separate coordinates into a Rect and passes useBuffer on unchanged.
            dst.UpdateFrom(from, new Rect(fromX, fromY, width, height), dstX, dstY, useBuffer);
        }
        #endregion
    }
}
