/*
 * Builds the debugger's summary of an untyped bitmap data object: size, stride, row padding, pixel
 * format, disposed state, type name and total byte size. The type name and byte size are computed
 * once in the constructor. All other properties read the wrapped object each time they are shown,
 * so they follow later changes such as disposal. Proxy wraps the same object so its pixels can be
 * viewed.
 */
using System;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     可视化调试器中显示 <see cref="BitmapData{T}" /> 对象中的信息。
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class BitmapDataDebugView
    {
        /// <summary>
        /// The object being described; every live property reads through it.
        /// </summary>
        private readonly IBitmapData _bitmapData;
        // 1024
        private const long OneKB = 1024L;
        // 1048576
        private const long OneMB = 1024 * 1024;
        // 1073741824
        private const long OneGB = 1024 * 1024 * 1024;
        // 1099511627776
        private const long OneTB = (long) 1024 * 1024 * 1024 * 1024;

        /// <summary>
        ///     获取内存大小格式化字符串。
        /// </summary>
        public string DataLength { get; }

        /// <summary>
        ///     获取 <see cref="BitmapData{T}" /> 对象的尺寸大小格式化字符串。
        /// </summary>
        public string Size => $"{_bitmapData.Width}x{_bitmapData.Height}";

        /// <summary>
        ///     获取 <see cref="BitmapData{T}" /> 对象每行存储的byte长度。
        /// </summary>
        public int Stride => _bitmapData.Stride;

        /// <summary>
        ///     获取 <see cref="BitmapData{T}" /> 对象的行填充数据的byte长度。
        /// </summary>
        public int Padding => _bitmapData.Stride -
                              _bitmapData.PixelFormat.GetStride(_bitmapData.Width, false);

        /// <summary>
        ///     获取像素格式。
        /// </summary>
        public string PixelFormat
            => $"{_bitmapData.PixelFormat} {_bitmapData.BytesPerPixel}Bytes/Pixel";

        /// <summary>
        ///     获取对象是否已被释放。
        /// </summary>
        public bool IsDisposed => _bitmapData.IsDisposed;

        /// <summary>
        ///     获取该类型。
        /// </summary>
        public BitmapDataProxy Proxy { get; }

        /// <summary>
        /// 获取类型名称。
        /// </summary>
        public string Type { get; }

        /// <summary>
        ///     初始化 <see cref="BitmapDataDebugView" /> 类的一个新实例。
        /// </summary>
        public BitmapDataDebugView(IBitmapData bitmapData)
        {
            // The proxy gets the same object unchanged, so both report one disposed state.
            Proxy = new BitmapDataProxy(bitmapData);
            _bitmapData = bitmapData;
            var type = _bitmapData.GetType();
            // Uses the reflection name as is, so a generic type keeps its backtick arity suffix,
            // for example "Foo`1".
            Type = type.Name;
            // The cast to long comes before the multiply, so a large image such as stride 40000 by
            // height 60000, about 2.4 billion bytes, does not overflow int. A negative stride
            // gives a negative product, which falls into the plain byte branch.
            DataLength = BytesToHumanReadable((long) _bitmapData.Stride * _bitmapData.Height);
        }

        /// <summary>
        /// Picks the largest 1024-based unit the value reaches. For example, 1536 becomes "1.50KB"
        /// and 5242880 becomes "5.00MB".
        /// </summary>
        private static string BytesToHumanReadable(long bytes)
        {
            string str;
            if (bytes < OneGB)
            {
                if (bytes < OneKB)
                {
                    str = $"{bytes}B";
                }
                else if (bytes < OneMB)
                {
                    str = $"{bytes / 1024f:f2}KB";
                }
                else
                {
                    str = $"{bytes / 1048576f:f2}MB";
                }
            }
            else if (bytes < OneTB)
            {
                str = $"{bytes / 1073741824f:f2}GB";
            }
            else
            {
                // Unlike the other branches, this one has no f2 specifier, so the quotient uses
                // default float formatting.
                str = $"{bytes / 1099511627776f}TB";
            }
            return str;
        }
    }
}
