/*
 * Adapts this library's CompressionLevel to GZipStream from System.IO.Compression, and exposes one
 * shared instance through IDataCompressor. Compression wraps an output stream that callers write
 * into, and decompression wraps a compressed stream to read from.
 */
using System.IO;
using IOGZipStream = System.IO.Compression.GZipStream;

namespace SysaLix.Briterio.IO.Compression
{
    public class GZipCompressor : IDataCompressor
    {
        public static IDataCompressor Instance { get; } = new GZipCompressor();

        public Stream CreateCompressStream(Stream outputStream, CompressionLevel level, bool leaveOpen)
        {
            // Any level other than Fastest or SmallestSize falls through the switch and keeps this
            // Fastest default.
            var compressionLevel = System.IO.Compression.CompressionLevel.Fastest;
            switch (level)
            {
                case CompressionLevel.Fastest:
                    compressionLevel = System.IO.Compression.CompressionLevel.Fastest;
                    break;
                case CompressionLevel.SmallestSize:
                    compressionLevel = System.IO.Compression.CompressionLevel.Optimal;
                    break;
                default:
                    break;
            }

            // The gzip trailer is written only when the returned stream is disposed, and leaveOpen
            // decides whether that also disposes outputStream.
            return new IOGZipStream(outputStream, compressionLevel, leaveOpen);
        }
        public Stream Decompress(Stream compressedStream, bool leaveOpen) 
            => new IOGZipStream(compressedStream, System.IO.Compression.CompressionMode.Decompress, leaveOpen);
    }
}
