/*
 * Wraps typed bitmap data for the debugger. It shows a short marker that depends on the disposed
 * state. When serialized, it writes the image's width, height, stride, format, disposed flag and
 * pixel bytes under the type BitmapData, so a reader rebuilds that type and not this proxy.
 * Dispose forwards to the wrapped data only when _needDispose is set.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     表示一个图像数据的调试代理。
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DebugDisplay,nq}")]
    public sealed class BitmapDataProxy<TPixel> : ISerializable, IDisposable where TPixel : unmanaged, IPixel
    {
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBitmapData<TPixel> _bitmapData;

        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _needDispose;

        /// <summary>
        /// Read by the DebuggerDisplay attribute, where nq drops the quotes. A null wrapped object
        /// counts as disposed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebugDisplay => IsDisposed ? ">>>Disposed<<<" : "<<< 查看图像";

        /// <summary>
        /// 图像数据。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IBitmapData<TPixel> BitmapData => _bitmapData;

        /// <summary>
        /// 获取是否已经释放。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDisposed => _bitmapData?.IsDisposed ?? true;

        /// <summary>
        ///     使用一个图像数据初始化 <see cref="BitmapDataProxy{TPixel}" /> 类的新实例。
        /// </summary>
        /// <param name="data"></param>
        public BitmapDataProxy(IBitmapData<TPixel> data)
        {
            // Stored as given. A null value makes IsDisposed report true.
            _bitmapData = data;
        }

        #region 序列化与反序列化
        private BitmapDataProxy(SerializationInfo info, StreamingContext context)
        {
            // Reading back into this type is refused, since the stream is tagged as BitmapData and
            // never names this proxy.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(BitmapData));
            info.AddValue("Width", _bitmapData.Width);
            info.AddValue("Height", _bitmapData.Height);
            // Stores the stride's magnitude, so a bottom-up layout with stride -400 is recorded as
            // 400.
            info.AddValue("Stride", _bitmapData.Stride < 0 ? -_bitmapData.Stride : _bitmapData.Stride);
            info.AddValue("PixelFormat", _bitmapData.PixelFormat);
            info.AddValue("IsDisposed", _bitmapData.IsDisposed);
            // Data is written only for live images, so a reader must check IsDisposed before
            // asking for it.
            if (!_bitmapData.IsDisposed)
            {
                info.AddValue("Data", _bitmapData.ToBytes());
            }
        }
        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // Only data this instance owns is released; otherwise the caller keeps ownership.
            if (_needDispose)
            {
                _bitmapData?.Dispose();
            }
        }
    }
}
