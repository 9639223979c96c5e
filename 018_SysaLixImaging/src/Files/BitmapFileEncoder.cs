/*
 * Writes uncompressed BMP files from bitmap sources. The static constructor builds the header size
 * and grayscale palettes once. WriteHeader then emits the file header, the info header and, for
 * 8-bit gray only, a 256-entry palette. Encode calls WriteHeader first and then streams the pixel
 * rows straight after it, because the file header's data offset points to the byte right after
 * those headers and the palette.
 */
using SysaLix.Imaging.Exceptions;
using SysaLix.Imaging.StreamData;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging.Files
{
    public class BitmapFileEncoder : IEncoder
    {
        /// <summary>
        /// Combined byte size of the file header and the info header. It is the pixel-data offset
        /// when no palette follows.
        /// </summary>
        private static readonly uint HeaderSize;
        /// <summary>
        /// 256 BGRA entries of 4 bytes each (1024 bytes), where entry i has blue, green and red all
        /// equal to i and alpha 0.
        /// </summary>
        private static readonly byte[] GrayPalette;
        private static readonly byte[] Gray16Palette;
        /// <summary>
        /// Pixel data must follow the header directly. WriteHeader throws for unsupported formats
        /// before it writes any byte.
        /// </summary>
        public void Encode(IBitmapSource source, Stream outputStream)
        {
            WriteHeader(source.PixelFormat, source.Width, source.Height, outputStream);
            // Aligned bitmap data is copied as one raw block. Any other source goes through its
            // source stream.
            if (source is IBitmapData data && data.IsAligned())
            {
                using var ds = data.ToDataStream();
                ds.CopyTo(outputStream);
            }
            else
            {
                using var ss = source.ToSourceStream(true);
                ss.CopyTo(outputStream);
            }
        }

        public static BitmapFileEncoder Instance { get; }

        static unsafe BitmapFileEncoder()
        {
            // All static fields are set here, since their declarations have no initializers.
            HeaderSize = (uint)(sizeof(BitmapFileHeader) + sizeof(BitmapInfoHeader));
            GrayPalette = new byte[1024];
            Gray16Palette = new byte[65536 * 4];
            Instance = new BitmapFileEncoder();

            fixed (byte* p = &GrayPalette[0])
            {
                var palette = new Span<BGRA_8U>(p, 256);
                for (int i = 0; i < palette.Length; i++)
                {
                    palette[i] = new BGRA_8U { B = (byte)i, G = (byte)i, R = (byte)i, A = 0 };
                }
            }

            fixed (byte* p = &Gray16Palette[0])
            {
                var palette = new Span<BGRA_8U>(p, 65536);
                for (int i = 0; i < palette.Length; i++)
                {
                    // Scales 16-bit gray down to 8 bits and truncates. For example, i = 32768
                    // gives 32768/65535*255 ≈ 127.5, stored as 127, and i = 65535 gives 255.
                    palette[i] = new BGRA_8U { B = (byte)(i / 65535f * 255), G = (byte)(i / 65535f * 255), R = (byte)(i / 65535f * 255), A = 0 };
                }
            }
        }

        /// <summary>
        /// This accepts the same four formats that WriteHeader can map to a bit count. Both
        /// switches must change together.
        /// </summary>
        public bool IsPixelFormatSupported(PixelFormatInfo formatInfo)
        {
            var f = (KnownFormat)formatInfo;
            switch (f)
            {
                case KnownFormat.Gray_8U:
                case KnownFormat.Gray_16U:
                case KnownFormat.BGRA_8U:
                case KnownFormat.BGR_8U:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps the format to bits per pixel: 8 for Gray_8U, 16 for Gray_16U, 24 for BGR_8U and 32
        /// for BGRA_8U.
        /// </summary>
        internal static unsafe void WriteHeader(PixelFormatInfo formatInfo, int width, int height, Stream outputStream)
        {
            var f = (KnownFormat)formatInfo;
            //写文件头
            uint bitWidth;
            switch (f)
            {
                case KnownFormat.Gray_8U:
                    bitWidth = 8;
                    break;
                case KnownFormat.Gray_16U:
                    bitWidth = 16;
                    break;
                case KnownFormat.BGR_8U:
                    bitWidth = 24;
                    break;
                case KnownFormat.BGRA_8U:
                    bitWidth = 32;
                    break;
                default:
                    throw new FormatNotSupportedException("不支持的Bitmap格式");
            }
            // 0x42 0x4D is the "BM" signature. The negative height in the info header marks rows
            // as stored top-down. Compression 0 means uncompressed, and 3780 pixels per metre is
            // about 96 DPI.
            var fileHeader = new BitmapFileHeader
            {
                TypeByte1 = 0x42,
                TypeByte2 = 0x4D,
                OffBits = HeaderSize,
                Size = HeaderSize + (uint)formatInfo.GetDataLength(width, height, true)
            };
            //写信息头
            var infoHeader = new BitmapInfoHeader
            {
                Size = (uint)sizeof(BitmapInfoHeader),
                Width = width,
                Height = -height,
                Planes = 1,
                BitCount = (ushort)bitWidth,
                Compression = 0,
                SizeImage = (uint)formatInfo.GetDataLength(width, height, true),
                XPelsPerMeter = 3780,
                YPelsPerMeter = 3780,
                ClrUsed = 0,
                ClrImportant = 0
            };
            byte[]? palette = null;
            //将颜色映射表写入Stream
            if (f == KnownFormat.Gray_8U)
            {
                // 256 entries × 4 bytes = 1024. The pixel offset and the total file size both grow
                // by this amount, so the data starts after the palette.
                var pLen = (uint)(sizeof(BGRA_8U) * 256);
                fileHeader.OffBits += pLen;
                fileHeader.Size += pLen;
                infoHeader.ClrUsed = 256;
                palette = GrayPalette;
            }


            var headerBuf = new byte[sizeof(BitmapFileHeader)];
            fixed (void* p = &headerBuf[0])
            {
                // The buffers are freshly allocated and exactly sizeof the struct, so no old
                // contents need releasing.
                Marshal.StructureToPtr(fileHeader, new IntPtr(p), false);
            }
            outputStream.Write(headerBuf, 0, headerBuf.Length);

            var infoBuf = new byte[sizeof(BitmapInfoHeader)];
            fixed (void* p = &infoBuf[0])
            {
                Marshal.StructureToPtr(infoHeader, new IntPtr(p), false);
            }
            outputStream.Write(infoBuf, 0, infoBuf.Length);

            if (palette != null)
            {
                outputStream.Write(palette, 0, palette.Length);
            }
        }
    }
}
