using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using SysaLix.Imaging.Diagnostics;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 放在共享内存（可命名）中的图像数据
    /// </summary>
    [DebuggerTypeProxy(typeof(BitmapDataDebugView))]
    public sealed class SharedBitmapData : IBitmapData
    {
        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;

        public string Name { get; }
        public IntPtr Scan0 { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; private set; }
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        public SharedBitmapData(int width, int height, PixelFormatInfo pixelFormat, bool aligned)
            : this(null, width, height, pixelFormat, aligned)
        {
        }

        public unsafe SharedBitmapData(string name, int width, int height, PixelFormatInfo pixelFormat, bool aligned)
        {
            Name = name;
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            Stride = pixelFormat.GetStride(width, aligned);
            long length = Math.Max((long)Stride * height, 1);
            // Mono cannot map unnamed shared memory, so an unnamed block gets a unique name.
            _file = MemoryMappedFile.CreateOrOpen(name ?? "SysaLix.Imaging." + Guid.NewGuid().ToString("N"), length);
            _view = _file.CreateViewAccessor(0, length);
            byte* p = null;
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            Scan0 = new IntPtr(p + _view.PointerOffset);
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => BitmapDataCore.CopyPixels(this, thisRect, target);

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _file.Dispose();
        }
    }
}
