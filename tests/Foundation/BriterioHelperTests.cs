/*
 * Round-trips data through the Briterio JSON and compression helpers using files in the temp
 * folder. Each test writes with one helper, reads back with its counterpart and compares the
 * result with what was written. File names get a fresh GUID so repeated runs always start from new
 * files.
 */
using System;
using System.IO;
using System.Linq;
using SysaLix.Briterio.IO.Compression;
using SysaLix.Briterio.Utility;
using Xunit;

namespace Tests.Foundation
{
    public class BriterioHelperTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int[] Values { get; set; }
        }

        private static string TempFile(string name) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);

        [Fact]
        public void JsonFileRoundTrips()
        {
            var file = TempFile(".json");
            Assert.True(new Sample { Name = "board", Values = new[] { 1, 2, 3 } }.SerializeToFile(file).Success);

            var read = JsonHelper.FromJsonFile<Sample>(file);
            Assert.True(read.Success);
            Assert.Equal("board", read.Data.Name);
            Assert.Equal(new[] { 1, 2, 3 }, read.Data.Values);

            // A fresh GUID name points at a file that was never written, so the read must fail
            // with code -1 instead of throwing.
            var missing = JsonHelper.FromJsonFile<Sample>(TempFile(".json"));
            Assert.False(missing.Success);
            Assert.Equal(-1, missing.Code);
        }

        [Fact]
        public void CompressedFileRoundTrips()
        {
            // The bytes cycle through 0 to 6, so the 100000-byte input is highly repetitive and
            // gzip should shrink it, which the length check below relies on.
            var data = Enumerable.Range(0, 100000).Select(i => (byte)(i % 7)).ToArray();
            var file = TempFile(".gz");
            data.CompressToFile(file, GZipCompressor.Instance);
            Assert.True(new FileInfo(file).Length < data.Length);

            // Decompress gets only the path, so it has to recognise the gzip format by itself.
            using (var stream = CompressHelper.Decompress(file))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Assert.Equal(data, ms.ToArray());
            }
        }

        [Fact]
        public void ZipEntriesRoundTrip()
        {
            var file = TempFile(".zip");
            CompressHelper.CreateZipFile(file, zip =>
            {
                zip.AddTextEntry("info.txt", "hello");
                zip.AddEntry("data.bin", new byte[] { 1, 2, 3 });
            });

            // Filled inside the reader callback and checked after OpenZipReader returns.
            string text = null;
            byte[] bytes = null;
            CompressHelper.OpenZipReader(file, zip =>
            {
                Assert.True(zip.ReadTextEntry("info.txt", out text));
                Assert.True(zip.TryReadEntry("data.bin", s => { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }, out bytes));
                Assert.False(zip.ReadTextEntry("missing.txt", out _));
            });
            Assert.Equal("hello", text);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        }
    }
}
