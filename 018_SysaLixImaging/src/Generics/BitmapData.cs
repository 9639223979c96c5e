/*
 * Typed image buffer in unmanaged memory whose pixel format comes from the pixel struct's name.
 * The constructor allocates and zeroes one HGlobalMemory block, and CopyPixelsTo checks the
 * rectangle and copies it to a typed destination through BitmapDataCopy.
 */
using System;
using System.Diagnostics;
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging.Generics
{
    /// <summary>
    /// 拥有非托管内存、像素类型为 TPixel 的图像数据；像素格式由 TPixel 的名称决定
    /// </summary>
    [DebuggerTypeProxy(typeof(BitmapDataDebugView<>.ViewType))]
    public sealed unsafe class BitmapData<TPixel> : IBitmapData<TPixel> where TPixel : unmanaged, IPixel
    {
        /// <summary>
        /// Parsed once for each TPixel; a struct name that is not a KnownFormat name gives
        /// NotSupported.
        /// </summary>
        private static readonly PixelFormatInfo Format = PixelFormatInfo.Parse(typeof(TPixel).Name);

        private readonly HGlobalMemory _memory;

        public TPixel* Scan0 => (TPixel*)_memory.Pointer.ToPointer();
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat => Format;
        public bool IsDisposed => _memory.IsDisposed;
        public int BytesPerPixel => sizeof(TPixel);

        public BitmapData(int width, int height, bool aligned)
        {
            Width = width;
            Height = height;
            // When aligned, rows round up to 4 bytes (width 5 of a 2-byte pixel: 10 becomes 12).
            // Otherwise the mask ~0 leaves width times pixel size unchanged.
            Stride = (width * sizeof(TPixel) + (aligned ? 3 : 0)) & (aligned ? ~3 : ~0);
            _memory = HGlobalMemory.Alloc((long)Stride * height);
            // New pixels start at zero.
            _memory.Clear();
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst<TPixel> target)
        {
            // Checked first, because Scan0 is no longer valid after Dispose.
            if (IsDisposed) throw new ObjectDisposedException(nameof(BitmapData<TPixel>));
            Validator.Check(Width, Height, thisRect.X, thisRect.Y, thisRect.Width, thisRect.Height);
            BitmapDataCopy.CopyPixels(new CopySrc<TPixel>(Scan0, Stride, thisRect.X, thisRect.Y, thisRect.Width, thisRect.Height),
                target, sizeof(TPixel));
        }

        public void Dispose() => _memory.Dispose();
    }
}
