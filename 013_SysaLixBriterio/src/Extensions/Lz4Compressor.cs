/*
 * Implements IDataCompressor with LZ4 frame streams: writing compresses and reading decompresses.
 * leaveOpen decides whether disposing the wrapper also closes the inner stream.
 */
using System.IO;
using K4os.Compression.LZ4;
using K4os.Compression.LZ4.Streams;
using SysaLix.Briterio.IO.Compression;

namespace SysaLix.Briterio.Extensions.Lz4Compressor
{
    /// <summary>
    /// LZ4 frame format (K4os.Compression.LZ4.Streams), for the .lz4 block images.
    /// </summary>
    public class Lz4Compressor : IDataCompressor
    {
        public static IDataCompressor Instance { get; } = new Lz4Compressor();

        /// <summary>
        /// Only SmallestSize picks the maximum LZ4 level; Fastest and any other value use the fast
        /// level.
        /// </summary>
        public Stream CreateCompressStream(Stream outputStream, CompressionLevel level, bool leaveOpen = false)
            => LZ4Stream.Encode(outputStream,
                level == CompressionLevel.SmallestSize ? LZ4Level.L12_MAX : LZ4Level.L00_FAST, 0, leaveOpen);

        public Stream Decompress(Stream compressedStream, bool leaveOpen)
            => LZ4Stream.Decode(compressedStream, 0, leaveOpen);
    }
}
