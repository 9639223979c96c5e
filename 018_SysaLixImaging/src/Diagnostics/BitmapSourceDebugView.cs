using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     可视化调试器显示 <see cref="BitmapSource" /> 对象的信息。
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public sealed class BitmapSourceDebugView
    {
        /// <summary>
        /// Debugger view for untyped sources; every value is read live from the source.
        /// </summary>
        private readonly IBitmapSource _bitmapSource;

        /// <summary>
        ///     获取<see cref="BitmapSource" />对象的尺寸大小的格式化字符串。
        /// </summary>
        public string Size => $"{_bitmapSource.Width}x{_bitmapSource.Height}";

        /// <summary>
        ///     获取<see cref="BitmapSource" />对象的像素格式格式化字符串。
        /// </summary>
        public string PixelFormat => $"{_bitmapSource.PixelFormat} {_bitmapSource.BytesPerPixel}";

        /// <summary>
        ///     获取该对象是否已被释放。
        /// </summary>
        public bool IsDisposed => _bitmapSource.IsDisposed;

        /// <summary>
        ///     获取该对象。
        /// </summary>
        public BitmapSourceProxy Proxy { get; }

        /// <summary>
        ///     初始化<see cref="BitmapSourceDebugView" />类的一个新实例。
        /// </summary>
        /// <param name="bitmapSource">位图对象。</param>
        public BitmapSourceDebugView(IBitmapSource bitmapSource)
        {
            // The proxy wraps the same source and does not dispose it, because _needDispose is
            // false here.
            Proxy = new BitmapSourceProxy(bitmapSource);
            _bitmapSource = bitmapSource;
        }
    }

    /// <summary>
    ///     与 <see cref="IBitmapSource{T}" /> 关联的类型调试图视。
    /// </summary>
    public sealed class BitmapSourceDebugView<TPixel> where TPixel : unmanaged, IPixel
    {
        private readonly IBitmapSource _bitmapSource;

        /// <summary>
        ///     获取<see cref="IBitmapSource{TPixel}" />对象的尺寸大小的格式化字符串。
        /// </summary>
        public string Size => $"{_bitmapSource.Width}x{_bitmapSource.Height}";

        /// <summary>
        ///     获取<see cref="IBitmapSource{TPixel}" />对象的像素格式格式化字符串。
        /// </summary>
        public string PixelFormat => $"{_bitmapSource.PixelFormat} {_bitmapSource.BytesPerPixel}";

        /// <summary>
        ///     获取该对象是否已被释放。
        /// </summary>
        public bool IsDisposed => _bitmapSource.IsDisposed;

        /// <summary>
        ///     获取该对象。
        /// </summary>
        public BitmapSourceProxy Proxy { get; }

        /// <summary>
        /// 初始化<see cref="BitmapSourceDebugView" />类的一个新实例。
        /// </summary>
        /// <param name="bitmapSource"></param>
        public BitmapSourceDebugView(IBitmapSource<TPixel> bitmapSource)
        {
            // The adapter exposes a typed source through the untyped interface the proxy expects.
            _bitmapSource = new Adapter(bitmapSource);
            Proxy = new BitmapSourceProxy(_bitmapSource);
        }

        /// <summary>
        /// 用于创建调试的适配器。
        /// </summary>
        private sealed class Adapter : IBitmapSource
        {
            /// <summary>
            /// Borrowed reference; the adapter's Dispose is empty, so disposing the proxy never
            /// disposes the real source.
            /// </summary>
            private readonly IBitmapSource<TPixel> _source;

            public Adapter(IBitmapSource<TPixel> source)
            {
                _source = source;
            }

            /// <inheritdoc />
            public void Dispose()
            {
            }

            /// <inheritdoc />
            public int Width => _source.Width;

            /// <inheritdoc />
            public int Height => _source.Height;

            /// <inheritdoc />
            public PixelFormatInfo PixelFormat => _source.PixelFormat;

            /// <inheritdoc />
            public bool IsDisposed => _source.IsDisposed;

            /// <inheritdoc />
            public int BytesPerPixel => _source.BytesPerPixel;

            /// <inheritdoc />
            public unsafe void CopyPixelsTo(Rect thisRect, CopyDst target)
            {
                // Reinterprets the untyped destination pointer as TPixel; this relies on the
                // destination layout matching the source's pixel format.
                _source.CopyPixelsTo(thisRect,
                    new CopyDst<TPixel>((TPixel*) target.Scan0.ToPointer(), target.Stride, target.X, target.Y));
            }
        }
    }
}
