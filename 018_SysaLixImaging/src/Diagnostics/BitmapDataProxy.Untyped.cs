/*
 * Wraps an IBitmapData for the debugger and for serialization. GetObjectData writes the size, an
 * unpadded stride, the format, the disposed flag and, for live images, the pixel bytes, and
 * records BitmapData as the serialized type. The private constructor reads those fields back and
 * allocates a new BitmapData. It copies the bytes in through a temporary BitmapDataCore over the
 * pinned array; only a proxy built this way disposes its image.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     表示一个图像数据的调试代理（非泛型）。序列化时写出图像字段和像素字节，
    ///     反序列化时重建一份自己拥有的 <see cref="BitmapData" />。
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DebugDisplay,nq}")]
    public sealed class BitmapDataProxy : ISerializable, IDisposable
    {
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBitmapData _bitmapData;

        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _needDispose;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebugDisplay => IsDisposed ? ">>>Disposed<<<" : "<<< 查看图像";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IBitmapData BitmapData => _bitmapData;

        /// <summary>
        /// A proxy with no image, such as one read back from a disposed image, reports itself as
        /// disposed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDisposed => _bitmapData?.IsDisposed ?? true;

        public BitmapDataProxy(IBitmapData data)
        {
            _bitmapData = data;
        }

        private unsafe BitmapDataProxy(SerializationInfo info, StreamingContext context)
        {
            var width = info.GetInt32("Width");
            var height = info.GetInt32("Height");
            var stride = info.GetInt32("Stride");
            var format = (PixelFormatInfo)info.GetValue("PixelFormat", typeof(PixelFormatInfo));
            // A disposed image was written without a Data entry, so reading stops here and
            // _bitmapData stays null.
            if (info.GetBoolean("IsDisposed")) return;
            var data = (byte[])info.GetValue("Data", typeof(byte[]));
            var bitmapData = new Imaging.BitmapData(width, height, format, true);
            // An empty array has no element 0 to pin, so the copy is skipped; the pointer is valid
            // only inside fixed, and the core only marks itself disposed on leaving using.
            if (data.Length > 0)
                fixed (void* ptr = &data[0])
                using (var core = new BitmapDataCore(new IntPtr(ptr), width, height, stride, format))
                    core.CopyPixelsTo(bitmapData);
            _bitmapData = bitmapData;
            _needDispose = true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(Imaging.BitmapData));
            info.AddValue("Width", _bitmapData.Width);
            info.AddValue("Height", _bitmapData.Height);
            info.AddValue("Stride", _bitmapData.PixelFormat.GetStride(_bitmapData.Width, false));
            info.AddValue("PixelFormat", _bitmapData.PixelFormat);
            info.AddValue("IsDisposed", _bitmapData.IsDisposed);
            if (!_bitmapData.IsDisposed)
            {
                info.AddValue("Data", _bitmapData.ToBytes());
            }
        }

        public void Dispose()
        {
            // Only a proxy rebuilt by deserialization owns its image; a proxy around caller data
            // leaves disposal to the caller.
            if (_needDispose)
            {
                _bitmapData?.Dispose();
            }
        }
    }
}
