/*
 * Holds an image in one unmanaged block of Stride * Height bytes, allocated on construction and
 * freed by Dispose. Serialization writes size, stride, format and a disposed flag, plus a byte
 * copy of the pixels while the image is live. Deserialization reallocates the block and copies the
 * pixels back, or leaves the image without memory when the flag was set.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using SysaLix.Imaging.Diagnostics;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 拥有非托管内存的图像数据，可序列化
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(BitmapDataDebugView))]
    public sealed class BitmapData : IBitmapData, ISerializable
    {
        [NonSerialized]
        private HGlobalMemory _memory;

        public IntPtr Scan0 => _memory?.Pointer ?? IntPtr.Zero;
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        /// <summary>
        /// True both when no block was ever allocated and after Dispose.
        /// </summary>
        public bool IsDisposed => _memory == null || _memory.IsDisposed;
        public int BytesPerPixel => PixelFormat.BytesPerPixel;

        /// <summary>
        /// 数据长度（Stride * Height）
        /// </summary>
        public long DataLength => (long)Stride * Height;

        public BitmapData(int width, int height, PixelFormatInfo pixelFormat)
            : this(width, height, pixelFormat, true, true)
        {
        }

        public BitmapData(int width, int height, PixelFormatInfo pixelFormat, bool aligned)
            : this(width, height, pixelFormat, aligned, true)
        {
        }

        /// <param name="aligned">行跨度按4字节对齐</param>
        /// <param name="clear">分配后将内存置0</param>
        public BitmapData(int width, int height, PixelFormatInfo pixelFormat, bool aligned, bool clear)
        {
            // The format is checked before the sizes, so an unknown format with a negative width
            // throws FormatNotSupportedException. A zero height is allowed and gives a DataLength
            // of 0.
            if (!pixelFormat.IsKnownFormat())
                throw new Exceptions.FormatNotSupportedException(pixelFormat.ToString());
            if (width < 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height < 0) throw new ArgumentOutOfRangeException(nameof(height));
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            // With aligned set, rows are padded to 4 bytes: a width of 3 at 3 bytes per pixel
            // gives a stride of 12 rather than 9.
            Stride = pixelFormat.GetStride(width, aligned);
            _memory = HGlobalMemory.Alloc(DataLength);
            if (clear) _memory.Clear();
        }

        private unsafe BitmapData(SerializationInfo info, StreamingContext context)
        {
            Width = info.GetInt32("Width");
            Height = info.GetInt32("Height");
            Stride = info.GetInt32("Stride");
            PixelFormat = (PixelFormatInfo)info.GetValue("PixelFormat", typeof(PixelFormatInfo));
            // A disposed image comes back with no memory, so IsDisposed stays true and Scan0 is
            // zero.
            if (info.GetBoolean("IsDisposed")) return;
            var data = (byte[])info.GetValue("Data", typeof(byte[]));
            _memory = HGlobalMemory.Alloc(DataLength);
            // The copy is capped at DataLength, and a shorter array fills only the start of the
            // block. An empty array skips the copy, since &data[0] would throw on it.
            if (data.Length > 0)
                fixed (byte* p = &data[0])
                    Buffer.MemoryCopy(p, _memory.Pointer.ToPointer(), DataLength, Math.Min(data.LongLength, DataLength));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Width", Width);
            info.AddValue("Height", Height);
            info.AddValue("Stride", Stride);
            info.AddValue("PixelFormat", PixelFormat);
            info.AddValue("IsDisposed", IsDisposed);
            if (!IsDisposed)
            {
                // The whole block, row padding included, goes into the array.
                var data = new byte[DataLength];
                this.CopyBytesTo(data, 0);
                info.AddValue("Data", data);
            }
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target) => BitmapDataCore.CopyPixels(this, thisRect, target);

        public void Dispose()
        {
            // Frees the block but keeps the reference, so IsDisposed then reads the memory's own
            // flag.
            _memory?.Dispose();
        }

        public override string ToString() => $"{Width}x{Height},{PixelFormat}";
    }
}
