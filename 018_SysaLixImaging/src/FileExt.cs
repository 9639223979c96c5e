/*
 * Writes a bitmap source to a file or stream, either as raw rows through a BitmapSourceStream or
 * through a supplied IEncoder. Raw saving creates any missing parent directories first.
 */
using System.IO;
using System.Runtime.CompilerServices;
using SysaLix.Imaging;


namespace SysaLix.Imaging
{
    /// <summary>
    /// 为文件序列化和反序列化提供扩展方法
    /// </summary>
    public static class FileExt
    {
        /// <summary>
        /// 保存为原始数据文件
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="file">文件名和路径</param>
        /// <param name="toAligned">按4字节步幅对齐写入文件</param>
        /// <returns>文件长度</returns>
        public static long SaveRawFile(this IBitmapSource data, string file, bool toAligned = false)
        {
            // GetDirectoryName returns null for a root path, which becomes an
            // InvalidOperationException. An empty result means a bare file name in the current
            // directory, so no directory is created.
            var dir = Path.GetDirectoryName(file) ?? throw new System.InvalidOperationException();
            if (dir.Length > 0) Directory.CreateDirectory(dir);
            // FileMode.Create overwrites an existing file.
            using (var s = new FileStream(file, FileMode.Create))
            using (var stream = data.ToSourceStream(toAligned))
            {
                stream.CopyTo(s);
                // The returned length is the written file size, which includes row padding when
                // toAligned is true.
                return s.Length;
            }
        }

        /// <summary>
        /// 保存到指定格式的文件和指定的输出流中
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="outputStream">指定的输出流</param>
        /// <param name="encoder">指定的格式</param>
        public static void Save(this IBitmapSource data, Stream outputStream, IEncoder encoder)
        {
            // The stream is left open; disposing it stays with the caller.
            encoder.Encode(data, outputStream);
        }

        /// <summary>
        /// 保存到指定格式的文件
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="fileName">文件名和路径</param>
        /// <param name="encoder">指定的格式</param>
        public static void SaveToFile(this IBitmapSource data, string fileName, IEncoder encoder)
        {
            // File.Create also truncates an existing file. Unlike SaveRawFile, this method creates
            // no directories.
            using (var fileStream = File.Create(fileName))
            {
                encoder.Encode(data, fileStream);
            }
        }
    }
}
