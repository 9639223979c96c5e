/*
 * Copies bitmap pixels into managed byte arrays in three ways. Single arrays are filled row by row
 * through a ManagedBitmapData wrapper and UpdateFrom. When the image exceeds one array, it is
 * split into chunks read from a BitmapSourceStream. Raw dumps of Stride·Height bytes go through
 * MemoryHelper.
 */
using System;
using System.Runtime.CompilerServices;
using SysaLix.Imaging.Generics;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging
{
    public static class ManagedExt
    {
        /// <summary>
        /// 转换为托管对象
        /// </summary>
        /// <param name="bitmapData">源位图数据</param>
        /// <param name="aligned">是否按4字节步幅对齐[false]</param>
        /// <returns>byte[]对象</returns>
        public static unsafe byte[] ToBytes(this IBitmapData bitmapData, bool aligned = false)
        {
            // The array's stride is set by aligned rather than taken from the source, so row
            // padding may be added or dropped.
            var stride = bitmapData.PixelFormat.GetStride(bitmapData.Width, aligned);
            var data = new byte[stride * bitmapData.Height];
            using var managedData = new ManagedBitmapData<byte>(
                    data,
                    bitmapData.Width,
                    bitmapData.Height,
                    stride,
                    0,
                    bitmapData.PixelFormat);
            managedData.UpdateFrom(bitmapData);

            return data;
        }

        public static byte[] ToBytes<TPixel>(this IBitmapData<TPixel> bitmapData)
            where TPixel : unmanaged, IPixel
        {
            var data = new byte[bitmapData.Stride * bitmapData.Height];
            // Dumps Stride·Height bytes as they lie in memory, padding included.
            bitmapData.CopyBytesTo(data, 0);
            return data;
        }

        public static byte[][] ToBytesArray(this IBitmapData bitmapData, bool aligned = false)
        {
            var stride = bitmapData.PixelFormat.GetStride(bitmapData.Width, aligned);
            long totalBytes = (long)stride * bitmapData.Height;

            // Up to int.MaxValue - 56 bytes, the same figure as the chunk size below, a single
            // array is enough.
            if (totalBytes <= int.MaxValue - 56)
            {
                var data = new byte[stride * bitmapData.Height];
                using var managedData = new ManagedBitmapData<byte>(
                    data,
                    bitmapData.Width,
                    bitmapData.Height,
                    stride,
                    0,
                    bitmapData.PixelFormat);
                managedData.UpdateFrom(bitmapData);

                return new[] { data };
            }

            //分多次读取
            var count = (int)Math.Ceiling(totalBytes / 2147483591.0);
            var result = new byte[count][];
            // The stream yields rows in order with the chosen alignment, so each read continues
            // where the previous chunk stopped.
            using var stream = new SysaLix.Imaging.StreamData.BitmapSourceStream(bitmapData, aligned);
            for (int i = 0; i < result.Length; i++)
            {
                // The last chunk holds the bytes left after all the full chunks.
                int bufferSize = i < result.Length - 1 ? 2147483591 : (int)(totalBytes - (long)i * 2147483591);

                result[i] = new byte[bufferSize];
                stream.Read(result[i], 0, bufferSize);
            }

            return result;
        }

        public static long CopyBytesTo(this IBitmapData bitmapData, byte[] dst, long start)
        {
            // Room left in dst after start; a start beyond the end throws ArgumentException.
            long len = dst.Length - start;
            if (len < 0)
                throw new ArgumentException(nameof(start));
            int totalBytes = bitmapData.Stride * bitmapData.Height;
            // Copies at most the image's Stride·Height bytes. Example: dst of 100 bytes, start 40,
            // 10 rows of 8 bytes gives len = min(60, 80) = 60.
            len = Math.Min(len, totalBytes);
            unsafe
            {
                // Pinning keeps the array from moving while the native copy runs.
                fixed (byte* pDst = &dst[start])
                    MemoryHelper.UnsafeCopyBytesTo(bitmapData.Scan0, pDst, len);

            }
            return len;
        }

        public static long CopyBytesTo<TPixel>(this IBitmapData<TPixel> bitmapData, byte[] dst, long start)
            where TPixel : unmanaged, IPixel
        {
            long len = dst.Length - start;
            if (len < 0)
                throw new ArgumentException(nameof(start));
            int totalBytes = bitmapData.Stride * bitmapData.Height;
            len = Math.Min(len, totalBytes);
            unsafe
            {
                fixed (byte* pDst = &dst[start])
                    MemoryHelper.UnsafeCopyBytesTo(new IntPtr(bitmapData.Scan0), pDst, len);
            }
            return len;
        }
    }
}
