/*
 * Declares the contracts shared across the library: a pixel marker and a per-pixel converter,
 * image sources that copy rectangles out, data with direct memory access, sources that accept
 * pixels in, whole-region converters, encoders, caches, and the enums for copy mode, rotation and
 * flipping.
 */
using System;
using System.IO;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 像素类型的标记接口
    /// </summary>
    public interface IPixel
    {
    }

    /// <summary>
    /// 单个像素的格式转换器
    /// </summary>
    public interface IPixelConverter<TFrom, TTo>
        where TFrom : unmanaged, IPixel
        where TTo : unmanaged, IPixel
    {
        void Convert(ref TFrom from, ref TTo to);
    }

    /// <summary>
    /// 图像源：可以按矩形区域复制出像素数据
    /// </summary>
    public interface IBitmapSource : IDisposable
    {
        int Width { get; }
        int Height { get; }
        PixelFormatInfo PixelFormat { get; }
        bool IsDisposed { get; }
        int BytesPerPixel { get; }

        /// <summary>
        /// 将本图像 thisRect 区域的像素复制到 target 指向的内存（target.X, target.Y 为写入起点）
        /// </summary>
        void CopyPixelsTo(Rect thisRect, CopyDst target);
    }

    /// <summary>
    /// 可直接访问内存的图像数据
    /// </summary>
    public interface IBitmapData : IBitmapSource
    {
        /// <summary>
        /// Address of the first row; rows follow one another Stride bytes apart.
        /// </summary>
        IntPtr Scan0 { get; }
        int Stride { get; }
    }

    /// <summary>
    /// 可以从外部内存更新像素的图像源
    /// </summary>
    public interface IMutableBitmapSource : IBitmapSource
    {
        /// <summary>
        /// Writes src into this image with its top-left corner at toThisX, toThisY.
        /// </summary>
        void UpdateFrom(CopySrc src, int toThisX, int toThisY);
    }

    /// <summary>
    /// 图像格式转换器：把源图像的区域转换为目标格式写入目标内存
    /// </summary>
    public interface IBitmapDataConverter
    {
        /// <summary>
        /// Reads srcRect from source and writes it to target in dstFormat; an implementation may
        /// throw for formats it cannot handle.
        /// </summary>
        void Convert(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat);
    }

    /// <summary>
    /// 图像文件编码器
    /// </summary>
    public interface IEncoder
    {
        void Encode(IBitmapSource source, Stream outputStream);
        bool IsPixelFormatSupported(PixelFormatInfo formatInfo);
    }

    /// <summary>
    /// 与源图像同步的缓存
    /// </summary>
    public interface ICache
    {
        void UpdateFromSource();
        void UpdateToSource();
    }

    /// <summary>
    /// 托管内存上的图像数据，只能在 Use 的回调中访问
    /// </summary>
    public interface IManagedBitmapData : IDisposable
    {
        void Use(Action<IBitmapData> action);
    }

    public enum CopyType
    {
        /// <summary>创建时即复制源数据</summary>
        Copy,
        /// <summary>创建时不复制，等待 UpdateFromSource</summary>
        None
    }

    public enum RotateType
    {
        RotateNone = 0,
        /// <summary>
        /// Values count quarter turns, so the value times 90 gives the angle in degrees.
        /// </summary>
        Rotate90 = 1,
        Rotate180 = 2,
        Rotate270 = 3,
        None = RotateNone
    }

    /// <summary>
    /// 翻转方式；FlipX 为左右翻转（沿 X 方向），FlipY 为上下翻转
    /// </summary>
    public enum FlipType
    {
        None = 0,
        /// <summary>
        /// FlipX and FlipY are separate bits, and FlipXY = 3 sets both.
        /// </summary>
        FlipX = 1,
        FlipY = 2,
        FlipXY = 3,
        /// <summary>
        /// Horizontal, Vertical and Both are aliases with the same values.
        /// </summary>
        Horizontal = FlipX,
        Vertical = FlipY,
        Both = FlipXY
    }

    public enum RotateFlip
    {
        Rotate180FlipNone,
        Rotate180FlipX,
        Rotate180FlipY,
        Rotate180FlipXY,
        Rotate270FlipNone,
        Rotate270FlipX,
        Rotate270FlipY,
        Rotate270FlipXY
    }
}
