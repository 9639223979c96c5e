/*
 * Compresses files with an IDataCompressor and builds or reads zip archives with
 * System.IO.Compression. Compression defaults to GZipCompressor.Instance at the Fastest level and
 * opens the target with File.Create, so an existing file is overwritten. Each input shape (file
 * path, stream, byte range, callback) ends in a copy into the compressing stream. Zip writers go
 * through AddEntry, which creates one entry and hands its open stream to a callback. Zip readers
 * go through TryGetEntryStream, which returns false when the entry is absent; TryReadEntry builds
 * on it and disposes the entry stream after its callback.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Newtonsoft.Json;
using SysaLix.Briterio.IO.Compression;
using CompressionLevel = System.IO.Compression.CompressionLevel;

namespace SysaLix.Briterio.Utility
{
    public static class CompressHelper
    {
        /// <summary>
        /// The file stream and the archive are both disposed once the action returns, so neither
        /// the archive nor its entries may be used outside the callback.
        /// </summary>
        public static void OpenZipReader(string zipFile, Action<ZipArchive> action)
        {
            using (var stream = new FileStream(zipFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    action.Invoke(archive);
                }
            }
        }

        #region 压缩/解压

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="file">压缩文件名</param>
        /// <param name="dataCompressor">压缩器，为空时使用GZip</param>
        public static Stream Decompress(string file, IDataCompressor dataCompressor = null)
        {
            dataCompressor ??= GZipCompressor.Instance;
            // The file stream opened here is not disposed in this method, so how long it lives
            // depends on what the caller does with the returned stream.
            return dataCompressor.Decompress(File.OpenRead(file), false);
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="inputFile">原始文件名</param>
        /// <param name="outputFile">压缩后文件名</param>
        /// <param name="compressor">压缩器，为空时使用GZip</param>
        public static void CompressToFile(string inputFile, string outputFile, IDataCompressor compressor = null)
        {
            // Passing leaveOpen: false lets the stream overload dispose this stream after copying;
            // the using block still closes it if that overload throws first.
            using (var stream = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                CompressToFile(stream, outputFile, leaveOpen: false, compressor);
            }
        }

        public static void CompressToFile(this Stream input, string outputFile, bool leaveOpen = false, IDataCompressor dataCompressor = null)
        {
            // The copy starts at the input's current position, not at its beginning, so a stream
            // that was already read gives a shorter output.
            using (Stream stream = (dataCompressor ?? GZipCompressor.Instance).CreateCompressStream(File.Create(outputFile), SysaLix.Briterio.IO.Compression.CompressionLevel.Fastest))
            {
                input.CopyTo(stream);
                // The input is disposed only after the copy succeeds; if CopyTo throws, the input
                // stays open whatever leaveOpen says.
                if (!leaveOpen)
                    input.Dispose();
            }
        }

        public static void CompressToFile(this byte[] input, string outputFile, IDataCompressor dataCompressor = null)
            => input.CompressToFile(0, input.Length, outputFile, dataCompressor);

        public static void CompressToFile(this byte[] input, int index, int count, string outputFile
            , IDataCompressor dataCompressor = null)
        {
            // The MemoryStream wraps the slice without copying it; for example, index 4 and count
            // 10 compress bytes 4 through 13 only.
            using (MemoryStream ms = new MemoryStream(input, index, count))
            {
                CompressToFile(ms, outputFile, false, dataCompressor);
            }
        }

        /// <summary>
        /// The action writes uncompressed bytes to the compressing stream. That stream is disposed
        /// when the action returns, so the action must not keep it.
        /// </summary>
        public static void CompressToFile(string outputFile, Action<Stream> action, IDataCompressor dataCompressor = null)
        {
            using (Stream stream = (dataCompressor ?? GZipCompressor.Instance).CreateCompressStream(File.Create(outputFile), SysaLix.Briterio.IO.Compression.CompressionLevel.Fastest))
            {
                action.Invoke(stream);
            }
        }
        #endregion

        /// <summary>
        /// Files are packed recursively with relative, slash-separated entry names. A folder that
        /// does not exist still gives an empty zip, because the archive is created before the
        /// existence check.
        /// </summary>
        public static void PackFolderToZip(string folderPath, string zipFileName)
        {
            var dir = new DirectoryInfo(folderPath);
            using (var zip = CreateZipFile(zipFileName))
            {
                if (dir.Exists)
                {
                    // n is the folder path length plus one for the separator. For example,
                    // "C:\data\" trims to "C:\data" (7 characters), so n is 8 and
                    // "C:\data\a\b.txt" becomes "a\b.txt".
                    int n = dir.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1;
                    FileInfo[] files = dir.GetFiles("*", SearchOption.AllDirectories);
                    foreach (var fi in files)
                    {
                        // Backslashes become '/', the separator used in zip entry names.
                        string entryName = fi.FullName.Substring(n).Replace("\\", "/");
                        zip.AddFileEntry(entryName, fi.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. Because leaveOpen is not set, the archive
        /// owns the FileStream and closes it when the caller disposes the archive.
        /// </summary>
        public static ZipArchive CreateZipFile(string fileName)
            => new ZipArchive(new FileStream(fileName, FileMode.Create), ZipArchiveMode.Create);

        public static void CreateZipFile(string fileName, Action<ZipArchive> func)
        {
            using (var zip = CreateZipFile(fileName))
            {
                func.Invoke(zip);
            }
        }

        /// <summary>
        /// Each source stream is copied from its current position and is not disposed here, so the
        /// caller still owns it.
        /// </summary>
        public static void CreateZipFile(string fileName, IEnumerable<EntryInfo> entries)
        {
            using (var zip = CreateZipFile(fileName))
            {
                foreach (var item in entries)
                {
                    var entry = zip.CreateEntry(item.Name, item.CompressionLevel);
                    using (Stream stream = entry.Open())
                    {
                        item.Stream.CopyTo(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Describes one entry for the CreateZipFile overload above: its name, a source stream to
        /// copy from, and its compression level.
        /// </summary>
        public struct EntryInfo
        {
            public EntryInfo(string name, Stream stream, CompressionLevel compressionLevel = CompressionLevel.Fastest)
            {
                this.Name = name;
                this.Stream = stream;
                this.CompressionLevel = compressionLevel;
            }

            public string Name { get; }
            public Stream Stream { get; }
            public CompressionLevel CompressionLevel { get; }
        }

        /// <summary>
        /// Each Add* helper creates its entry at the Fastest level. The entry stream is closed
        /// before the helper returns, which matters because Create mode lets only one entry be
        /// written at a time.
        /// </summary>
        public static void AddEntry(this ZipArchive zip, string entryName, Action<Stream> action)
        {
            var newEntry = zip.CreateEntry(entryName, CompressionLevel.Fastest);
            using (Stream stream = newEntry.Open())
            {
                action.Invoke(stream);
            }
        }

        public static void AddEntry(this ZipArchive zip, string entryName, byte[] data)
            => zip.AddEntry(entryName, (stream) =>
            {
                // The read-only MemoryStream wraps data without copying it.
                using (MemoryStream ms = new MemoryStream(data, false))
                {
                    ms.CopyTo(stream);
                }
            });

        public static void AddFileEntry(this ZipArchive zip, string entryName, string fileName)
            => zip.AddEntry(entryName, stream =>
            {
                using (FileStream fs = File.OpenRead(fileName))
                {
                    fs.CopyTo(stream);
                }
            });

        public static void AddTextEntry(this ZipArchive zip, string entryName, string content)
        {
            zip.AddEntry(entryName, stream =>
            {
                // StreamWriter writes UTF-8 by default, and disposing it also closes the entry
                // stream.
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(content);
                }
            });
        }

        /// <summary>
        /// Unlike AddFileEntry, the entry name defaults to the file's name, and FileShare.Read lets
        /// other readers keep the file open.
        /// </summary>
        public static void AddFile(this ZipArchive zip, string filePath, string entryName = null)
        {
            entryName ??= Path.GetFileName(filePath);
            zip.AddEntry(entryName, stream =>
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.CopyTo(stream);
                }
            });
        }

        /// <summary>
        /// On true, the caller owns the returned stream and must dispose it; length is the entry's
        /// uncompressed size.
        /// </summary>
        public static bool TryGetEntryStream(this ZipArchive zip, string entryName, out Stream stream, out long length)
        {
            var entry = zip.GetEntry(entryName);
            if (entry == null)
            {
                stream = null;
                length = 0;
                return false;
            }
            stream = entry.Open();
            length = entry.Length;
            return true;
        }

        /// <summary>
        /// On false, item stays default. The stream is disposed after func runs, even if func
        /// throws.
        /// </summary>
        public static bool TryReadEntry<T>(this ZipArchive zip, string entryName, Func<Stream, long, T> func, out T item)
        {
            item = default;

            if (!TryGetEntryStream(zip, entryName, out Stream stream, out long length)) return false;

            using (stream)
            {
                item = func.Invoke(stream, length);
                return true;
            }
        }

        public static bool TryReadEntry<T>(this ZipArchive zip, string entryName, Func<Stream, T> func, out T item)
        {
            item = default;

            if (!TryGetEntryStream(zip, entryName, out Stream stream, out long _)) return false;

            using (stream)
            {
                item = func.Invoke(stream);
                return true;
            }
        }

        /// <summary>
        /// StreamReader works out the encoding from a byte order mark and otherwise reads UTF-8.
        /// </summary>
        public static bool ReadTextEntry(this ZipArchive zip, string entryName, out string content)
            => zip.TryReadEntry(entryName, (stream) =>
            {
                using (stream)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }, out content);

        /// <summary>
        /// A false result only means the entry is missing; malformed JSON throws from the
        /// deserializer instead.
        /// </summary>
        public static bool ReadObjectEntry<T>(this ZipArchive zip, string entryName, out T content)
            => zip.TryReadEntry(entryName, (stream) =>
            {
                using (stream)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
                    }
                }
            }, out content);
    }
}
