/*
 * Exposes the pixels of a WIC bitmap as IBitmapData by locking the whole bitmap for reading and
 * writing when it is constructed, then handing the lock's buffer pointer, size and stride to a
 * BitmapDataCore. That core answers every property and performs CopyPixelsTo. The pointer is
 * usable only while the lock is held, so the adapter must be disposed before the bitmap is used
 * elsewhere. WicHelper's BMP and JPEG save methods do this by filling the adapter inside a using
 * block before encoding.
 */
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.GDI.Diagnostics;
using System.Diagnostics;
using Vortice.WIC;

namespace SysaLix.Imaging.Wic
{
    /// <summary>
    /// Represent a bitmap data based on built-in Windows Imaging Component.
    /// </summary>
    [DebuggerTypeProxy(typeof(BitmapDataDebugView))]
    [DebuggerDisplay("{DebugDisplay,nq}")]
    public sealed class WicBitmapAdapter : IBitmapData
    {
        /// <summary>
        /// Lock on Source, held from construction until Dispose; its buffer pointer is what Scan0
        /// exposes.
        /// </summary>
        private readonly IWICBitmapLock _bitmapData;
        /// <summary>
        /// Receives every property and copy request, working on the locked buffer described by
        /// pointer, width, height, stride and format.
        /// </summary>
        private readonly BitmapDataCore _bitmapDataCore;

        private string DebugDisplay => DebugDisplayHelper.GetDebugDisplayText(this);

        /// <summary>
        /// The original source.
        /// </summary>
        public IWICBitmap Source { get; }

        /// <inheritdoc cref="BitmapDataCore.Scan0"/>
        public nint Scan0 => _bitmapDataCore.Scan0;

        /// <inheritdoc cref="BitmapDataCore.Width"/>
        public int Width => _bitmapDataCore.Width;

        /// <inheritdoc cref="BitmapDataCore.Height"/>
        public int Height => _bitmapDataCore.Height;

        /// <inheritdoc cref="BitmapDataCore.Stride"/>
        public int Stride => _bitmapDataCore.Stride;

        /// <inheritdoc cref="BitmapDataCore.PixelFormat"/>
        public PixelFormatInfo PixelFormat => _bitmapDataCore.PixelFormat;

        /// <inheritdoc cref="BitmapDataCore.IsDisposed"/>
        public bool IsDisposed => _bitmapDataCore.IsDisposed;

        /// <inheritdoc cref="BitmapDataCore.BytesPerPixel"/>
        public int BytesPerPixel => _bitmapDataCore.BytesPerPixel;

        /// <inheritdoc cref="WicBitmapAdapter"/>
        public WicBitmapAdapter(IWICBitmap bmp)
        {
            Source = bmp;
            if (WicHelper.GetFormat(bmp) == PixelFormatInfo.NotSupported)
                throw new System.NotSupportedException($"{bmp.PixelFormat} is not supported.");
            // No rectangle is passed, so the whole bitmap is locked; read and write flags together
            // let pixels be copied both into and out of it.
            _bitmapData = Source.Lock(BitmapLockFlags.Write | BitmapLockFlags.Read);
            _bitmapDataCore = new BitmapDataCore(_bitmapData.Data.DataPointer, _bitmapData.Size.Width, _bitmapData.Size.Height,
                _bitmapData.Stride, WicHelper.GetFormat(bmp));
        }

        /// <inheritdoc cref="BitmapDataCore.CopyPixelsTo(Rect, CopyDst)"/>
        public void CopyPixelsTo(Rect thisRect, CopyDst target) => _bitmapDataCore.CopyPixelsTo(thisRect, target);

        /// <summary>
        /// Free used resource.
        /// </summary>
        public void Dispose()
        {
            // The lock is released before the core is disposed, and Scan0 should not be used after
            // this.
            _bitmapData?.Release();
            _bitmapDataCore?.Dispose();
        }
    }
}
