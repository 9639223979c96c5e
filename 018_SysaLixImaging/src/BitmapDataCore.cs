/*
 * Wraps pixel memory owned elsewhere and exposes its address, size, row stride and format through
 * IBitmapData. A region copy checks disposal and bounds, then passes BitmapDataCopy a CopySrc that
 * points at the requested rectangle. Dispose only sets IsDisposed, which later copies test, so the
 * memory at Scan0 is never freed here.
 */
using System;
using System.Diagnostics;
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 不拥有内存的图像数据：描述 Scan0 处已有的像素内存。释放时只做标记。
    /// </summary>
    [DebuggerTypeProxy(typeof(BitmapDataDebugView))]
    public class BitmapDataCore : IBitmapData
    {
        public IntPtr Scan0 { get; protected set; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; protected set; }
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        public BitmapDataCore(IntPtr scan0, int width, int height, int stride, PixelFormatInfo pixelFormat)
        {
            // No argument is checked here; width, height and stride are taken as the layout of the
            // memory at scan0.
            Scan0 = scan0;
            Width = width;
            Height = height;
            Stride = stride;
            PixelFormat = pixelFormat;
        }

        /// <summary>
        /// 复制 thisRect 区域（必须在图像内）到目标
        /// </summary>
        public void CopyPixelsTo(Rect thisRect, CopyDst target)
        {
            CopyPixels(this, thisRect, target);
        }

        internal static void CopyPixels(IBitmapData data, Rect thisRect, CopyDst target)
        {
            // Disposal is tested first, so a disposed image throws before its Scan0 is read or the
            // rectangle is validated.
            if (data.IsDisposed) throw new ObjectDisposedException(data.GetType().Name);
            Validator.Check(data.Width, data.Height, thisRect.X, thisRect.Y, thisRect.Width, thisRect.Height);
            BitmapDataCopy.CopyPixels(
                new CopySrc(data.Scan0, data.Stride, thisRect.X, thisRect.Y, thisRect.Width, thisRect.Height, data.BytesPerPixel),
                target);
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }
}
