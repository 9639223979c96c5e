/*
 * Reads and writes image files in two formats. An LBT-RAW image is a packed pixel file plus a text
 * description of width, height and pixel format. Opening one parses the description first, checks
 * that the pixel file is long enough, then wraps the stream in a BitmapStreamReader; loading reads
 * the whole image through that reader. Saving writes the pixels and then the description.
 * Uncompressed BMP files are read row by row into a new BitmapData, with the bit count choosing
 * the pixel format.
 */
using System;
using System.Globalization;
using System.IO;
using SysaLix.Imaging.StreamData;

namespace SysaLix.Imaging.Files
{
    /// <summary>
    /// LBT-RAW 文件的描述（.info 文件）。RAW 文件是紧密排列（不对齐）的像素行，
    /// 宽、高和像素格式写在同名加 ".info" 的文本文件里，每行一个 "键=值"。
    /// </summary>
    public sealed class LBTRawFile
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public PixelFormatInfo PixelFormat { get; set; }

        public static string GetInfoFileName(string rawFile) => rawFile + ".info";

        /// <summary>
        /// Unknown keys and lines without '=' are skipped; keys match without regard to case, and a
        /// repeated key overwrites the earlier value.
        /// </summary>
        public static LBTRawFile ParseInfoFile(string infoFile)
        {
            var info = new LBTRawFile { PixelFormat = PixelFormatInfo.NotSupported };
            foreach (var line in File.ReadAllLines(infoFile))
            {
                // Splits at the first '=', so a value may itself contain '='.
                int i = line.IndexOf('=');
                if (i < 0) continue;
                var key = line.Substring(0, i).Trim();
                var value = line.Substring(i + 1).Trim();
                if (key.Equals("Width", StringComparison.OrdinalIgnoreCase))
                    info.Width = int.Parse(value, CultureInfo.InvariantCulture);
                else if (key.Equals("Height", StringComparison.OrdinalIgnoreCase))
                    info.Height = int.Parse(value, CultureInfo.InvariantCulture);
                else if (key.Equals("PixelFormat", StringComparison.OrdinalIgnoreCase))
                    info.PixelFormat = PixelFormatInfo.Parse(value);
            }
            // Also catches a missing key, since Width and Height start at 0 and PixelFormat starts
            // at NotSupported.
            if (info.Width <= 0 || info.Height <= 0 || !info.PixelFormat.IsKnownFormat())
                throw new FileFormatException($"Bad LBT-RAW info file: {infoFile}");
            return info;
        }

        public void SaveInfoFile(string infoFile)
        {
            // PixelFormat prints its name, which Parse reads back when the file is opened.
            File.WriteAllText(infoFile,
                $"Width={Width.ToString(CultureInfo.InvariantCulture)}\r\nHeight={Height.ToString(CultureInfo.InvariantCulture)}\r\nPixelFormat={PixelFormat}\r\n");
        }
    }

    /// <summary>
    /// 打开和保存图像文件（BMP、LBT-RAW）
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 打开 LBT-RAW 文件为按需读取的图像源（释放时关闭文件）
        /// </summary>
        public static BitmapStreamReader OpenLBTRawFileStream(string rawFile)
        {
            var info = LBTRawFile.ParseInfoFile(LBTRawFile.GetInfoFileName(rawFile));
            var stream = new FileStream(rawFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                // Uses the unpadded stride: width 5 in BGR_8U gives 15 bytes per row.
                var stride = info.PixelFormat.GetStride(info.Width, false);
                // A longer file is accepted; only a shorter one fails.
                if (stream.Length < (long)stride * info.Height)
                    throw new FileFormatException($"LBT-RAW file is shorter than its info: {rawFile}");
                return new BitmapStreamReader(stream, info.Width, info.Height, stride, info.PixelFormat, true);
            }
            catch
            {
                // Without this, a failure would leave the stream open, because no reader owns it
                // yet.
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 读入整个 LBT-RAW 文件
        /// </summary>
        public static BitmapData LoadLBTRawFile(string rawFile)
        {
            using (var reader = OpenLBTRawFileStream(rawFile))
                return reader.CloneData(true);
        }

        /// <summary>
        /// 保存为 LBT-RAW 文件（像素行 + .info 描述文件）
        /// </summary>
        public static void SaveLBTRawFile(this IBitmapSource image, string rawFile)
        {
            // Resolving the path once makes the pixel file and the description use the same
            // absolute path.
            rawFile = Path.GetFullPath(rawFile);
            image.SaveRawFile(rawFile, false);
            new LBTRawFile { Width = image.Width, Height = image.Height, PixelFormat = image.PixelFormat }
                .SaveInfoFile(LBTRawFile.GetInfoFileName(rawFile));
        }

        /// <summary>
        /// 读入未压缩的 BMP 文件：8 位为 Gray_8U（取索引值），16 位为 Gray_16U，24 位为 BGR_8U，32 位为 BGRA_8U
        /// </summary>
        public static unsafe BitmapData LoadBitmapFile(string file, bool aligned)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new BinaryReader(stream))
            {
                var header = Read<BitmapFileHeader>(reader);
                // The first two bytes must be the ASCII letters "BM".
                if (header.TypeByte1 != 0x42 || header.TypeByte2 != 0x4D)
                    throw new FileFormatException("Not a bitmap file");
                var info = Read<BitmapInfoHeader>(reader);
                PixelFormatInfo format;
                switch (info.BitCount)
                {
                    // 8-bit files keep the palette index as the gray value; the palette itself is
                    // never read.
                    case 8: format = PixelFormatInfo.Gray_8U; break;
                    case 16: format = PixelFormatInfo.Gray_16U; break;
                    case 24: format = PixelFormatInfo.BGR_8U; break;
                    case 32: format = PixelFormatInfo.BGRA_8U; break;
                    default: throw new FileFormatException($"Unsupported bit count {info.BitCount}");
                }
                // BI_RGB, or BI_BITFIELDS with 16/32 bit pixels
                if (info.Compression != 0 && !(info.Compression == 3 && info.BitCount >= 16))
                    throw new FileFormatException($"Compressed bitmaps are not supported ({info.Compression})");

                int width = info.Width;
                int height = Math.Abs(info.Height);
                // A positive Height means rows are stored bottom-up.
                bool bottomUp = info.Height > 0;
                int fileStride = format.GetStride(width, true);
                var data = new BitmapData(width, height, format, aligned, false);
                try
                {
                    var line = new byte[fileStride];
                    int rowBytes = format.GetStride(width, false);
                    for (int i = 0; i < height; i++)
                    {
                        // Each row is located from OffBits, so anything between the headers and
                        // the pixels is skipped.
                        stream.Position = header.OffBits + (long)fileStride * i;
                        int read = 0;
                        // Stream.Read may return fewer bytes than requested, so this loops until
                        // the padded row is full.
                        while (read < fileStride)
                        {
                            int n = stream.Read(line, read, fileStride - read);
                            if (n <= 0) throw new FileFormatException("Bitmap file is truncated");
                            read += n;
                        }
                        // Example for a bottom-up image of height 3: file row 0 goes to y 2, and
                        // file row 2 goes to y 0.
                        int y = bottomUp ? height - 1 - i : i;
                        fixed (byte* p = line)
                            Buffer.MemoryCopy(p, data.GetPixelPointer(0, y), rowBytes, rowBytes);
                    }
                    return data;
                }
                catch
                {
                    // Frees the unmanaged pixel memory before the exception leaves the method.
                    data.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reinterprets the next sizeof(T) bytes as T in host byte order; a short read means the
        /// file ended early.
        /// </summary>
        private static unsafe T Read<T>(BinaryReader reader) where T : unmanaged
        {
            var bytes = reader.ReadBytes(sizeof(T));
            if (bytes.Length < sizeof(T)) throw new FileFormatException("Bitmap file is truncated");
            fixed (byte* p = bytes)
                return *(T*)p;
        }
    }
}
