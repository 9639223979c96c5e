/*
 * Presents a source image as if it had another pixel format. Width and height come from the
 * source, while format and bytes per pixel come from the target. Each CopyPixelsTo call passes the
 * source, the region and the target format to the converter, so conversion happens on every copy
 * and nothing is cached. Dispose only sets a flag and leaves the source alone.
 */
using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 把源图像按目标格式呈现的图像源；像素在被复制时才转换（缺省用 DefaultBitmapDataConverter）。
    /// 不拥有源图像。
    /// </summary>
    public sealed class BitmapConverter : IBitmapSource
    {
        private readonly IBitmapSource _source;
        private readonly IBitmapDataConverter _converter;

        public BitmapConverter(IBitmapSource source, PixelFormatInfo targetFormat)
            : this(source, targetFormat, DefaultBitmapDataConverter.Instance)
        {
        }

        public BitmapConverter(IBitmapSource source, PixelFormatInfo targetFormat, IBitmapDataConverter converter)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            // A null converter falls back to the default, while a null source throws.
            _converter = converter ?? DefaultBitmapDataConverter.Instance;
            PixelFormat = targetFormat;
        }

        public int Width => _source.Width;
        public int Height => _source.Height;
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; private set; }
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        public void CopyPixelsTo(Rect thisRect, CopyDst target)
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(BitmapConverter));
            _converter.Convert(_source, thisRect, target, PixelFormat);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
