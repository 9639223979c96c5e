using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 直接访问图像内存的扩展方法
    /// </summary>
    public static class BitmapDataExt
    {
        /// <summary>
        /// 像素 (x, y) 的地址（不检查范围）
        /// </summary>
        public static unsafe byte* GetPixelPointer(this IBitmapData data, int x, int y)
        {
            return (byte*)data.Scan0.ToPointer() + (long)data.Stride * y + (long)data.BytesPerPixel * x;
        }

        /// <summary>
        /// 第 y 行的像素，按 T 解读（长度为 Width * BytesPerPixel / sizeof(T)）
        /// </summary>
        public static unsafe Span<T> GetLine<T>(this IBitmapData data, int y) where T : unmanaged
        {
            if (y < 0 || y >= data.Height) throw new ArgumentOutOfRangeException(nameof(y));
            return new Span<T>(GetPixelPointer(data, 0, y), data.Width * data.BytesPerPixel / sizeof(T));
        }

        /// <summary>
        /// 行跨度正好是按4字节对齐的行长度
        /// </summary>
        public static bool IsAligned(this IBitmapData data)
        {
            return data.Stride == data.PixelFormat.GetStride(data.Width, true);
        }

        /// <summary>
        /// 以指定对齐方式存放本图像所需的字节数
        /// </summary>
        public static long GetDataLength(this IBitmapSource source, bool aligned = true)
        {
            return source.PixelFormat.GetDataLength(source.Width, source.Height, aligned);
        }
    }
}
