/*
 * Wraps an untyped image source for the debugger and names a visualizer type by string.
 * Serializing copies the pixels into a tightly laid-out byte array and tags the stream as
 * BitmapDataProxy. The private constructor reads that same set of named values back. When the
 * image was live, it copies the bytes into a new BitmapData that this instance owns. The
 * constructor then sets _needDispose, so Dispose frees that copy. A proxy built from a caller's
 * source never frees it.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     表示一个图像源的调试代理。
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DebugDisplay,nq}")]
    [DebuggerVisualizer("SysaLix.Imaging.Diagnostics.ImageDataVisualizerVisualizer, SysaLix.Imaging.Diagnostics")]
    public sealed class BitmapSourceProxy : ISerializable, IDisposable
    {
        /// <summary>
        /// These are assigned only in the constructors, and GetObjectData writes its values
        /// explicitly.
        /// </summary>
        [NonSerialized]
        private readonly IBitmapSource _bitmapSource;

        [NonSerialized]
        private readonly bool _needDispose;

        // ReSharper disable once UnusedMember.Local
        private string DebugDisplay => IsDisposed ? ">>>Disposed<<<" : "<<< 查看图像";

        /// <summary>
        ///     获取该对象所指向的 <see cref="IBitmapSource" />。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IBitmapSource BitmapSource => _bitmapSource;

        /// <summary>
        /// 获取对象释放已被释放。
        /// </summary>
        public bool IsDisposed => _bitmapSource?.IsDisposed ?? true;

        /// <summary>
        ///     初始化<see cref="BitmapSourceProxy" />类的一个新实例。
        /// </summary>
        /// <param name="source">图像源</param>
        public BitmapSourceProxy(IBitmapSource source)
        {
            _bitmapSource = source;
        }

        #region 序列化与反序列化
        /// <summary>
        /// Expects Width, Height, Stride, PixelFormat and IsDisposed. It expects Data as well
        /// unless IsDisposed is true.
        /// </summary>
        private unsafe BitmapSourceProxy(SerializationInfo info, StreamingContext context)
        {
            var width = (int) info.GetValue("Width", typeof(int));
            var height = (int) info.GetValue("Height", typeof(int));
            var stride = (int) info.GetValue("Stride", typeof(int));
            var oldFormat = (PixelFormatInfo) info.GetValue("PixelFormat", typeof(PixelFormatInfo));
            var disposed = (bool) info.GetValue("IsDisposed", typeof(bool));
            if (disposed)
            {
                // Leaves _bitmapSource null and _needDispose false, so IsDisposed reports true and
                // Dispose does nothing.
                return;
            }
            var data = (byte[]) info.GetValue("Data", typeof(byte[]));
            var bitmapData = new BitmapData(width, height, oldFormat, true);
            _bitmapSource = bitmapData;
            // This instance created bitmapData, so it takes the duty to dispose it.
            _needDispose = true;
            // Pinning keeps the array in place while the temporary core reads from its address.
            // &data[0] needs at least one byte. The using block disposes the core after the copy,
            // and the owned bitmapData stays alive.
            fixed (void* ptr = &data[0])
            using (var bitmapDataCore = new BitmapDataCore(new IntPtr(ptr), width, height, stride, oldFormat))
            {
                bitmapDataCore.CopyPixelsTo(bitmapData);
            }
        }

        /// <inheritdoc />
        public unsafe void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(BitmapDataProxy));
            int stride;
            byte[] data;
            // One stride value drives both the buffer size and the copy, so the reader's Stride
            // matches the bytes.
            stride = BitmapSource.PixelFormat.GetStride(BitmapSource.Width);
            info.AddValue("IsDisposed", BitmapSource.IsDisposed);
            info.AddValue("Width", BitmapSource.Width);
            info.AddValue("Height", BitmapSource.Height);
            info.AddValue("Stride", stride);
            info.AddValue("PixelFormat", BitmapSource.PixelFormat);
            if (BitmapSource.IsDisposed)
            {
                // A disposed source still gets an empty Data entry. The reader returns before
                // reading it.
                info.AddValue("Data", Array.Empty<byte>());
                return;
            }
            // For example, stride 4000 and height 300 give a 1,200,000-byte buffer. The product is
            // computed in int.
            data = new byte[stride * BitmapSource.Height];
            fixed (void* ptr = &data[0])
            {
                // Copies every row into the pinned buffer at the computed stride.
                BitmapSource.CopyPixelsTo(new IntPtr(ptr), stride);
            }
            info.AddValue("Data", data);
        }
        #endregion

        /// <summary>
        /// 释放资源。
        /// </summary>
        public void Dispose()
        {
            if (_needDispose)
            {
                _bitmapSource?.Dispose();
            }
        }
    }
}
