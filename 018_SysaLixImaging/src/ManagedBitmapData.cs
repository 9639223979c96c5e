/*
 * Wraps a caller's managed array as image data. The array stays pinned for the object's lifetime
 * so that Scan0 remains valid. Pixels copy out through BitmapDataCore and in through UpdateFrom,
 * and Dispose unpins the array.
 */
using System;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 托管数组上的图像数据。数组在对象存活期间被固定（pinned），offset 以元素计。
    /// </summary>
    public sealed class ManagedBitmapData<T> : IBitmapData, IMutableBitmapSource
        where T : unmanaged
    {
        private GCHandle _handle;

        public T[] Data { get; }
        public IntPtr Scan0 { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; private set; }
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        public unsafe ManagedBitmapData(T[] data, int width, int height, int stride, int offset, PixelFormatInfo pixelFormat)
        {
            // Stride and height are in bytes, while offset is in elements. For example, a ushort
            // array of 100 with offset 10 leaves 180 bytes, which is enough for stride 20 and
            // height 9.
            if ((long)stride * height > ((long)data.Length - offset) * sizeof(T))
                throw new ArgumentException("data is too small for the image", nameof(data));
            Data = data;
            Width = width;
            Height = height;
            Stride = stride;
            PixelFormat = pixelFormat;
            // Pinning stops the garbage collector from moving the array while Scan0 is in use.
            _handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Scan0 = _handle.AddrOfPinnedObject() + offset * sizeof(T);
        }

        /// <summary>
        /// Runs the action at once on this instance.
        /// </summary>
        public void Use(Action<IBitmapData> action) => action(this);

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => BitmapDataCore.CopyPixels(this, thisRect, target);

        public void UpdateFrom(CopySrc src, int toThisX, int toThisY)
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(ManagedBitmapData<T>));
            // The target rectangle is checked against this image's size before the copy.
            Utility.Validator.Check(Width, Height, toThisX, toThisY, src.Width, src.Height);
            Utility.BitmapDataCopy.CopyPixels(src, new CopyDst(Scan0, Stride, toThisX, toThisY));
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            // Guarded so that a handle that was never allocated is not freed.
            if (_handle.IsAllocated) _handle.Free();
        }
    }
}
