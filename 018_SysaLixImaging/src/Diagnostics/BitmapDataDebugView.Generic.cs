using System;
using System.Linq;
using SysaLix.Imaging.Generics;

namespace SysaLix.Imaging.Diagnostics
{
    /// <summary>
    ///     可视化调试器中显示 <see cref="BitmapData{T}" /> 对象中的信息。
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class BitmapDataDebugView<TPixel> where TPixel : unmanaged, IPixel
    {
        /// <summary>
        /// Holds a BitmapDataCore over the same memory, not the typed source, so the untyped proxy
        /// can share it; its IsDisposed reads the source's.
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
        ///     获取内存是否已被释放。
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
        public unsafe BitmapDataDebugView(IBitmapData<TPixel> bitmapData)
        {
            // Wraps the existing Scan0 pointer without copying; the view is valid only while the
            // source memory stays alive.
            _bitmapData = new SourceCore(bitmapData);
            Proxy = new BitmapDataProxy(_bitmapData);
            var type = bitmapData.GetType();
            Type = GetFormattedName(type);
            // Long multiplication keeps large images from overflowing int; for example a stride of
            // 4096 and a height of 1024 gives "4.00MB".
            DataLength = BytesToHumanReadable((long) _bitmapData.Stride * _bitmapData.Height);
        }

        /// <summary>
        /// Same thresholds as Humanizer: under 1024 prints whole bytes, and from 1 TB up the value
        /// has no fixed decimals.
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
                str = $"{bytes / 1099511627776f}TB";
            }
            return str;
        }

        /// <summary>
        /// Turns the generic name into C#-like form; for example a type named List`1 with argument
        /// Int32 becomes "List&lt;Int32&gt;".
        /// </summary>
        private static string GetFormattedName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }
            var str = type.GetGenericArguments()
                .Select(x => x.Name)
                .Aggregate((x1, x2) => x1 + ", " + x2);
            // Cuts the name at the backtick that marks the generic arity.
            return $"{type.Name.Substring(0, type.Name.IndexOf("`"))}<{str}>";
        }

        /// <summary>
        /// The source's memory, disposed when the source is.
        /// </summary>
        private sealed class SourceCore : BitmapDataCore, IBitmapData
        {
            private readonly IBitmapData<TPixel> _source;

            public unsafe SourceCore(IBitmapData<TPixel> source) : base(new IntPtr(source.Scan0), source.Width,
                source.Height, source.Stride, source.PixelFormat) => _source = source;

            public new bool IsDisposed => _source.IsDisposed;
        }

        /// <summary>
        /// 用于调试的实际类型。
        /// </summary>
        public class ViewType : BitmapDataDebugView<TPixel>
        {
            /// <summary>
            /// 创建调试视图。
            /// </summary>
            /// <param name="bitmapData"></param>
            public ViewType(IBitmapData<TPixel> bitmapData) : base(bitmapData)
            {
            }
        }
    }
}
