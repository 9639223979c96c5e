/*
 * Declares the two BMP header structs, laid out byte for byte as in the file. Pack = 1 removes
 * padding so the sizes stay 14 and 40 bytes, which lets FileHelper read each header by
 * reinterpreting raw bytes.
 */
using System.Runtime.InteropServices;

namespace SysaLix.Imaging.Files
{
    /// <summary>
    /// BMP 文件头（BITMAPFILEHEADER，14 字节）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BitmapFileHeader
    {
        public byte TypeByte1;
        public byte TypeByte2;
        public uint Size;
        public ushort Reserved1;
        public ushort Reserved2;
        /// <summary>
        /// Byte offset from the start of the file to the first pixel row.
        /// </summary>
        public uint OffBits;
    }

    /// <summary>
    /// BMP 信息头（BITMAPINFOHEADER，40 字节）；Height 为负表示自上而下存放
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BitmapInfoHeader
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;
    }
}
