using System;
using System.IO;
using System.Security.Cryptography;

namespace SysaLix.Briterio
{
    /// <summary>
    /// Files and buffers read or written through a crypto transform (the .bic images).
    /// </summary>
    public static class CryptoStreamHelper
    {
        /// <summary>
        /// A stream that transforms what is written to it into the file; disposing it writes the last block.
        /// </summary>
        public static Stream CreateFile(string path, ICryptoTransform transform)
            => new CryptoStream(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None), transform,
                CryptoStreamMode.Write);

        /// <summary>
        /// The file's content, transformed back, as a seekable stream (image decoders seek).
        /// </summary>
        public static Stream OpenFile(string path, ICryptoTransform transform) => From(File.ReadAllBytes(path), transform);

        public static Stream From(byte[] data, ICryptoTransform transform)
        {
            var result = new MemoryStream(data.Length);
            using (var crypto = new CryptoStream(new MemoryStream(data, false), transform, CryptoStreamMode.Read))
                crypto.CopyTo(result);
            result.Position = 0;
            return result;
        }
    }

    /// <summary>
    /// The .bic transform: every byte is combined with the key byte of its place in its 16-byte block,
    /// so one stateless instance both writes and reads, on any number of threads.
    /// </summary>
    public sealed class CryptoTransform : ICryptoTransform
    {
        private static readonly byte[] Key =
            { 0x5A, 0xC3, 0x17, 0x8E, 0x21, 0xB4, 0x6F, 0x90, 0x3D, 0xE2, 0x49, 0x76, 0xAB, 0x05, 0xD8, 0x1C };

        public static ICryptoTransform Instance { get; } = new CryptoTransform();

        public int InputBlockSize => Key.Length;
        public int OutputBlockSize => Key.Length;
        public bool CanTransformMultipleBlocks => true;
        public bool CanReuseTransform => true;

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            for (var i = 0; i < inputCount; i++)
                outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ Key[i % Key.Length]);
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            var output = new byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
            return output;
        }

        public void Dispose()
        {
        }
    }
}
