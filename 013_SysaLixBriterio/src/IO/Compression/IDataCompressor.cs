using System.IO;

namespace SysaLix.Briterio.IO.Compression
{
    /// <summary>
    /// A compression format: wraps a stream so that what is written to it is compressed, or what
    /// is read from it is decompressed.
    /// </summary>
    public interface IDataCompressor
    {
        Stream CreateCompressStream(Stream outputStream, CompressionLevel level, bool leaveOpen = false);

        Stream Decompress(Stream compressedStream, bool leaveOpen);
    }

    public enum CompressionLevel
    {
        Fastest,
        SmallestSize,
    }
}
