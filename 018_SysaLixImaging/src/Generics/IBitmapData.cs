/*
 * Generic versions of IBitmapSource and IBitmapData for a fixed pixel type. They have the same
 * members, except that copies take a typed CopyDst and Scan0 is a typed pointer.
 */
using System;

namespace SysaLix.Imaging.Generics
{
    /// <summary>
    /// 像素类型确定的图像源
    /// </summary>
    public interface IBitmapSource<TPixel> : IDisposable where TPixel : unmanaged, IPixel
    {
        int Width { get; }
        int Height { get; }
        PixelFormatInfo PixelFormat { get; }
        bool IsDisposed { get; }
        int BytesPerPixel { get; }
        void CopyPixelsTo(Rect thisRect, CopyDst<TPixel> target);
    }

    /// <summary>
    /// 像素类型确定、可直接访问内存的图像数据
    /// </summary>
    public unsafe interface IBitmapData<TPixel> : IBitmapSource<TPixel> where TPixel : unmanaged, IPixel
    {
        /// <summary>
        /// Start of row 0; each following row lies Stride bytes further on.
        /// </summary>
        TPixel* Scan0 { get; }
        int Stride { get; }
    }
}
