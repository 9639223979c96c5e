/*
 * Describes pixel layouts. KnownFormat names each layout and KnownDepth each channel type;
 * PixelFormatInfo joins a format with its depth, channel count and bytes per pixel. One instance
 * per known format is built once and stored in a table indexed by the enum value, so converting
 * from KnownFormat and parsing a name both return those same entries. Two values are equal when
 * their KnownFormat is equal.
 */
using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 已知的像素数据布局。名称中的通道顺序即内存中的字节顺序。
    /// Gray、Gray16、BGR、BGRA 为旧版名称。
    /// </summary>
    public enum KnownFormat
    {
        Unspecified = 0,
        /// <summary>
        /// Values run from 1 to 14 in this order, and the Known table below must keep the same
        /// order.
        /// </summary>
        Gray_8U,
        Gray_8S,
        Gray_16U,
        Gray_16S,
        Gray_32S,
        Gray_32F,
        RGB_8U,
        RGB_16U,
        BGR_8U,
        BGR_16U,
        ARGB_8U,
        ARGB_16U,
        BGRA_8U,
        BGRA_16U,

        /// <summary>
        /// Each alias shares the value of its newer name, so parsing either name gives the same
        /// format.
        /// </summary>
        Gray = Gray_8U,
        Gray16 = Gray_16U,
        BGR = BGR_8U,
        BGRA = BGRA_8U
    }

    /// <summary>
    /// 通道深度，数值与 OpenCV 的深度编码一致。CV_* 为旧版名称。
    /// </summary>
    public enum KnownDepth
    {
        Depth8U = 0,
        Depth8S = 1,
        Depth16U = 2,
        Depth16S = 3,
        Depth32S = 4,
        Depth32F = 5,

        CV_8U = Depth8U,
        CV_8S = Depth8S,
        CV_16U = Depth16U,
        CV_16S = Depth16S,
        CV_32S = Depth32S,
        CV_32F = Depth32F
    }

    /// <summary>
    /// 像素格式信息：布局、深度、通道数和每像素字节数
    /// </summary>
    [Serializable]
    public readonly struct PixelFormatInfo : IEquatable<PixelFormatInfo>
    {
        private readonly KnownFormat _format;
        /// <summary>
        /// Display name; ToString falls back to "NotSupported" for a default value, where this
        /// field is null.
        /// </summary>
        private readonly string _name;

        public KnownDepth Depth { get; }
        public int Channels { get; }
        public int BytesPerPixel { get; }

        private PixelFormatInfo(KnownFormat format, string name, KnownDepth depth, int channels, int bytesPerPixel)
        {
            _format = format;
            _name = name;
            Depth = depth;
            Channels = channels;
            BytesPerPixel = bytesPerPixel;
        }

        private static PixelFormatInfo Create(KnownFormat format, string name, KnownDepth depth, int channels)
        {
            // 8-bit depths take 1 byte per channel, 16-bit depths 2, and every other depth 4. So
            // Gray_32F has 4 bytes per pixel and BGRA_16U has 8.
            int channelBytes = depth switch
            {
                KnownDepth.Depth8U or KnownDepth.Depth8S => 1,
                KnownDepth.Depth16U or KnownDepth.Depth16S => 2,
                _ => 4
            };
            return new PixelFormatInfo(format, name, depth, channels, channels * channelBytes);
        }

        /// <summary>
        /// Unspecified format with depth -1, 0 channels and 0 bytes. A default PixelFormatInfo
        /// compares equal to it, because both hold Unspecified.
        /// </summary>
        public static readonly PixelFormatInfo NotSupported = new PixelFormatInfo(KnownFormat.Unspecified, "NotSupported", (KnownDepth)(-1), 0, 0);
        public static readonly PixelFormatInfo Gray_8U = Create(KnownFormat.Gray_8U, "Gray_8U", KnownDepth.Depth8U, 1);
        public static readonly PixelFormatInfo Gray_8S = Create(KnownFormat.Gray_8S, "Gray_8S", KnownDepth.Depth8S, 1);
        public static readonly PixelFormatInfo Gray_16U = Create(KnownFormat.Gray_16U, "Gray_16U", KnownDepth.Depth16U, 1);
        public static readonly PixelFormatInfo Gray_16S = Create(KnownFormat.Gray_16S, "Gray_16S", KnownDepth.Depth16S, 1);
        public static readonly PixelFormatInfo Gray_32S = Create(KnownFormat.Gray_32S, "Gray_32S", KnownDepth.Depth32S, 1);
        public static readonly PixelFormatInfo Gray_32F = Create(KnownFormat.Gray_32F, "Gray_32F", KnownDepth.Depth32F, 1);
        public static readonly PixelFormatInfo RGB_8U = Create(KnownFormat.RGB_8U, "RGB_8U", KnownDepth.Depth8U, 3);
        public static readonly PixelFormatInfo RGB_16U = Create(KnownFormat.RGB_16U, "RGB_16U", KnownDepth.Depth16U, 3);
        public static readonly PixelFormatInfo BGR_8U = Create(KnownFormat.BGR_8U, "BGR_8U", KnownDepth.Depth8U, 3);
        public static readonly PixelFormatInfo BGR_16U = Create(KnownFormat.BGR_16U, "BGR_16U", KnownDepth.Depth16U, 3);
        public static readonly PixelFormatInfo ARGB_8U = Create(KnownFormat.ARGB_8U, "ARGB_8U", KnownDepth.Depth8U, 4);
        public static readonly PixelFormatInfo ARGB_16U = Create(KnownFormat.ARGB_16U, "ARGB_16U", KnownDepth.Depth16U, 4);
        public static readonly PixelFormatInfo BGRA_8U = Create(KnownFormat.BGRA_8U, "BGRA_8U", KnownDepth.Depth8U, 4);
        public static readonly PixelFormatInfo BGRA_16U = Create(KnownFormat.BGRA_16U, "BGRA_16U", KnownDepth.Depth16U, 4);

        /// <summary>
        /// Must stay after the fields it lists: static fields are initialized in text order, and
        /// any field not yet set would enter the table as a default value. Index i holds the format
        /// whose value is i.
        /// </summary>
        private static readonly PixelFormatInfo[] Known =
        {
            NotSupported, Gray_8U, Gray_8S, Gray_16U, Gray_16S, Gray_32S, Gray_32F,
            RGB_8U, RGB_16U, BGR_8U, BGR_16U, ARGB_8U, ARGB_16U, BGRA_8U, BGRA_16U
        };

        /// <summary>
        /// 每行字节数；aligned 时按 4 字节对齐
        /// </summary>
        public int GetStride(int width, bool aligned = true)
        {
            int stride = width * BytesPerPixel;
            // Example: width 5 at 3 bytes per pixel is 15, and (15 + 3) & ~3 gives 16.
            return aligned ? (stride + 3) & ~3 : stride;
        }

        public long GetDataLength(int width, int height, bool aligned)
        {
            return (long)GetStride(width, aligned) * height;
        }

        public bool IsKnownFormat() => _format != KnownFormat.Unspecified;

        /// <summary>
        /// 与本格式同深度的单通道格式；无对应时为 Unspecified
        /// </summary>
        public KnownFormat GetChannelFormat()
        {
            // Guards NotSupported, whose depth of -1 matches no case.
            if (!IsKnownFormat()) return KnownFormat.Unspecified;
            return Depth switch
            {
                KnownDepth.Depth8U => KnownFormat.Gray_8U,
                KnownDepth.Depth8S => KnownFormat.Gray_8S,
                KnownDepth.Depth16U => KnownFormat.Gray_16U,
                KnownDepth.Depth16S => KnownFormat.Gray_16S,
                KnownDepth.Depth32S => KnownFormat.Gray_32S,
                KnownDepth.Depth32F => KnownFormat.Gray_32F,
                _ => KnownFormat.Unspecified
            };
        }

        /// <summary>
        /// 按名称取格式（KnownFormat 的任一名称），未知名称为 NotSupported
        /// </summary>
        public static PixelFormatInfo Parse(string name)
        {
            // Names are case-sensitive, and null gives NotSupported. Enum.TryParse also accepts
            // numeric text, so "3" gives Gray_16U; a number outside 1 to 14 becomes NotSupported
            // through the conversion below.
            return Enum.TryParse(name?.Trim(), out KnownFormat f) ? f : NotSupported;
        }

        public static implicit operator PixelFormatInfo(KnownFormat format)
        {
            int i = (int)format;
            // Index 0 and out-of-range values both map to NotSupported.
            return i > 0 && i < Known.Length ? Known[i] : NotSupported;
        }

        public static explicit operator KnownFormat(PixelFormatInfo formatInfo) => formatInfo._format;

        /// <summary>
        /// Only the format is compared, since depth, channels and name all follow from it.
        /// </summary>
        public static bool operator ==(PixelFormatInfo a, PixelFormatInfo b) => a._format == b._format;
        public static bool operator !=(PixelFormatInfo a, PixelFormatInfo b) => a._format != b._format;

        public bool Equals(PixelFormatInfo other) => _format == other._format;
        public override bool Equals(object obj) => obj is PixelFormatInfo other && Equals(other);
        public override int GetHashCode() => (int)_format;
        public override string ToString() => _name ?? "NotSupported";
    }
}
