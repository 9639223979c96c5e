/*
 * Direct pixel access on bitmap memory: row pointers, clearing or filling every pixel, and reading
 * or writing single pixels as an unmanaged type T. Objects that expose IBitmapData are written in
 * place through Scan0 and Stride. Other mutable sources are filled by pushing one stack-allocated
 * row through UpdateFrom for each row. The typed methods require sizeof(T) to equal BytesPerPixel,
 * so T must cover a whole pixel, e.g. a 4-byte struct for 4-byte pixels.
 */
using System;
using System.Runtime.CompilerServices;
using SysaLix.Imaging.Generics;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 提供使用非托管内存块快速设置图像数据的方法
    /// </summary>
    public static class PtrMethodExt
    {
        /// <summary>
        /// 获取指定行的数据首地址
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lineIndex">行索引</param>
        /// <returns></returns>
        public static unsafe IntPtr GetLineDataPtr(this IBitmapData data, int lineIndex)
        {
            // Pointer to pixel (0, lineIndex); this method does no range check.
            return new IntPtr(BitmapDataExt.GetPixelPointer(data, 0, lineIndex));
        }

        /// <summary>
        /// 清空全部数据
        /// </summary>
        /// <param name="data"></param>
        public static unsafe void Clear(this IMutableBitmapSource data)
        {
            // When the object exposes its memory, rows are zeroed in place, including any padding
            // bytes up to Stride.
            if (data is IBitmapData bitmapData)
            {
                for (var i = 0; i < data.Height; i++)
                {
                    // The (long) cast makes Stride·i a 64-bit product, so row offsets beyond the
                    // int range do not wrap.
                    var line = (byte*)bitmapData.Scan0.ToPointer() + (long)bitmapData.Stride * i;
                    var lineSpan = new Span<byte>(line, bitmapData.Stride);
                    lineSpan.Fill(0);
                }
                return;
            }

            //虽然有最快的方式，但是最兼容、最通用的方式还是使用下面这种方式 -
            var stride = data.PixelFormat.GetStride(data.Width, false);
            // One unaligned row of zeros lives on the stack and is reused for every row, e.g.
            // width 100 at 3 bytes per pixel gives 300 bytes.
            var p = stackalloc byte[stride];
            var span = new Span<byte>(p, stride);
            span.Fill(0);
            for (var i = 0; i < data.Height; i++)
            {
                // Row i of the target receives the zero row at x = 0. The source stride equals the
                // row length because the buffer holds a single row.
                data.UpdateFrom(new CopySrc(new IntPtr(p), stride, 0, 0, data.Width, 1, data.BytesPerPixel), 0, i);
            }
        }

        /// <summary>
        /// 将全部像素设置为指定的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="value">全部设置的值</param>
        public static unsafe void Clear<T>(this IMutableBitmapSource data, T value)
            where T : unmanaged
        {
            // The fill writes whole T values, so T must be exactly one pixel wide.
            if (sizeof(T) != data.BytesPerPixel)
                throw new InvalidOperationException(
                    "Clear<T> -> sizeof(T) != data.BytesPerPixel");

            var stride = data.PixelFormat.GetStride(data.Width, false);
            var p = stackalloc byte[stride];
            // Width copies of value are written into the stack row, and every target row is then
            // set from this same row.
            var span = new Span<T>(p, data.Width);
            span.Fill(value);

            for (var i = 0; i < data.Height; i++)
            {
                data.UpdateFrom(new CopySrc(new IntPtr(p), stride, 0, 0, data.Width, 1, data.BytesPerPixel), 0, i);
            }
        }


        /// <summary>
        /// 清空全部数据
        /// </summary>
        /// <param name="data"></param>
        public static unsafe void Clear(this IBitmapData data)
        {
            //虽然有最快的方式，但是最兼容、最通用的方式还是使用第一种 -
            var stride = data.PixelFormat.GetStride(data.Width, false);
            // Only the unaligned row length is zeroed from each row start, so padding bytes after
            // the pixels keep their values.
            for (var i = 0; i < data.Height; i++)
            {
                var p = BitmapDataExt.GetPixelPointer(data, 0, i);
                var span = new Span<byte>(p, stride);
                span.Fill(0);
            }
        }

        /// <summary>
        /// 将全部像素设置为指定的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="value">全部设置的值</param>
        public static unsafe void Clear<T>(this IBitmapData data, T value)
            where T : unmanaged
        {
            // Same one-pixel size rule as the mutable-source overload.
            if (sizeof(T) != data.BytesPerPixel)
                throw new InvalidOperationException(
                    "Clear<T> -> sizeof(T) != data.BytesPerPixel");

            // Fills width pixels starting at buffer; any padding after them is left untouched.
            void ClearLine(byte* buffer, int width)
            {
                var span = new Span<T>(buffer, width);
                span.Fill(value);
            }

            for (var i = 0; i < data.Height; i++)
            {
                // Each row starts at Scan0 plus Stride·i, computed in long.
                ClearLine((byte*)data.Scan0.ToPointer() + (long)data.Stride * i, data.Width);
            }
        }



        /// <summary>
        /// 获取1个像素的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static unsafe T GetPixel<T>(this IBitmapData source, int x, int y)
            where T : unmanaged
        {
            // Valid x runs from 0 to Width-1; with Width 100, both 100 and -1 are rejected.
            if (x > source.Width - 1 || x < 0)
                throw new ArgumentOutOfRangeException(nameof(x));
            if (y > source.Height - 1 || y < 0)
                throw new ArgumentOutOfRangeException(nameof(y));

            // Checked after the bounds, so an out-of-range coordinate is reported before a
            // mismatched T.
            if (sizeof(T) != source.BytesPerPixel)
                throw new InvalidOperationException("sizeof(T) != source.BytesPerPixel");

            return *((T*)BitmapDataExt.GetPixelPointer(source, x, y));
        }

        /// <summary>
        /// 获取1个像素的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static unsafe bool TryGetPixel<T>(this IBitmapData source, int x, int y, out T value)
            where T : unmanaged
        {
            value = default;
            // An out-of-range coordinate or a size mismatch returns false with value left at
            // default instead of throwing.
            if (x > source.Width - 1 || y > source.Height - 1 || x < 0 || y < 0)
                return false;

            if (sizeof(T) != source.BytesPerPixel)
                return false;

            value = *((T*)BitmapDataExt.GetPixelPointer(source, x, y));
            return true;
        }

        /// <summary>
        /// 获取1个像素的值（此方法不进行范围检查）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static unsafe T GetPixelUnsafe<T>(this IBitmapData source, int x, int y)
            where T : unmanaged
        {
            // There are no bounds or size checks, so callers must keep x and y inside the image
            // and T equal to one pixel.
            return *((T*)BitmapDataExt.GetPixelPointer(source, x, y));
        }

        /// <summary>
        /// 设置1个像素的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="pixelValue"></param>
        public static unsafe void SetPixel<T>(this IBitmapData source, int x, int y, T pixelValue) where T : unmanaged
        {
            // Unlike GetPixel, the size of T is checked before the coordinates.
            if (sizeof(T) != source.BytesPerPixel)
                throw new InvalidOperationException("SetPixel<T> -> sizeof(T) != source.BytesPerPixel");

            if (x < 0 || x > source.Width - 1)
                throw new ArgumentOutOfRangeException(nameof(x));
            if (y < 0 || y > source.Height - 1)
                throw new ArgumentOutOfRangeException(nameof(y));

            *((T*)BitmapDataExt.GetPixelPointer(source, x, y)) = pixelValue;
        }

        /// <summary>
        /// 设置1个像素的值（此方法不进行范围检查）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="pixelValue"></param>
        public static unsafe void SetPixelUnsafe<T>(this IBitmapData source, int x, int y, T pixelValue) where T : unmanaged
        {
            *((T*)BitmapDataExt.GetPixelPointer(source, x, y)) = pixelValue;
        }

    }
}
