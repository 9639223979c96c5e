/*
 * Exercises BitmapData across format conversion, sub-rectangles, BMP and raw files, GDI bitmaps,
 * OpenCvSharp operations and WIC JPEG encoding, along with the stride and Rect rules beneath them.
 * Most tests build a small image with Pattern, whose known pixel values make the expected results
 * easy to compute, then run one operation and compare pixels or whole byte dumps. xUnit creates a
 * new instance for each test, so each test gets its own temp folder from the constructor, deleted
 * with its files in Dispose.
 */
using System;
using System.IO;
using SysaLix.Imaging;
using SysaLix.Imaging.Exceptions;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Imaging.OpenCvSharp;
using SysaLix.Imaging.Wic;
using Xunit;

namespace Tests.Imaging
{
    public class ImagingTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "imaging-tests-" + Guid.NewGuid().ToString("N"));

        public ImagingTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>A width x height image whose pixel (x, y) is (x + 10 * y) in every channel byte.</summary>
        private static BitmapData Pattern(int width, int height, PixelFormatInfo format, bool aligned = true)
        {
            var data = new BitmapData(width, height, format, aligned);
            for (int y = 0; y < height; y++)
            {
                var line = data.GetLine<byte>(y);
                // i is the byte index within the row, so dividing by BytesPerPixel gives x, and
                // every channel of pixel (x, y) gets x + 10y, truncated to a byte.
                for (int i = 0; i < line.Length; i++) line[i] = (byte)(i / format.BytesPerPixel + 10 * y);
            }
            return data;
        }

        [Fact]
        public void ConvertsColorToGrayAnd8To16Bit()
        {
            using var color = new BitmapData(3, 2, PixelFormatInfo.BGRA_8U);
            color.SetPixel(1, 1, new BGRA_8U(0, 0, 255, 255));
            using var gray = color.Convert(PixelFormatInfo.Gray_8U);
            Assert.Equal(PixelFormatInfo.Gray_8U, gray.PixelFormat);
            // Pure red, since BGRA order puts 255 in R only, becomes 76, about 0.299 × 255 rounded
            // down.
            Assert.Equal(76, gray.GetPixel<Gray_8U>(1, 1).Gray);

            // Width 3 at 2 bytes a pixel is 6 bytes: aligned rows are padded to 8, packed rows
            // stay at 6.
            using var gray16Aligned = gray.Convert(KnownFormat.Gray_16U, true);
            using var gray16Packed = gray.Convert(KnownFormat.Gray_16U, false);
            Assert.Equal(8, gray16Aligned.Stride);
            Assert.Equal(6, gray16Packed.Stride);
            // Widening to 16 bits multiplies by 257, which maps 255 to 65535, so 76 becomes 19532.
            Assert.Equal(76 * 257, gray16Aligned.GetPixel<Gray_16U>(1, 1).Gray);
            Assert.Equal(76 * 257, gray16Packed.GetPixel<Gray_16U>(1, 1).Gray);
        }

        [Fact]
        public void CopiesSubRectangle()
        {
            using var image = Pattern(7, 5, PixelFormatInfo.BGR_8U);
            // CloneData copies, so sub (2, 0) is image (4, 1) = 4 + 10 = 14, and sub (0, 1) is
            // image (2, 2) = 22.
            using var sub = image.CloneData(new Rect(2, 1, 3, 2));
            Assert.Equal(new BGR_8U(14, 14, 14), sub.GetPixel<BGR_8U>(2, 0));
            Assert.Equal(new BGR_8U(22, 22, 22), sub.GetPixel<BGR_8U>(0, 1));
            // CreateSubRef shares the image's memory, so writing view (0, 0) changes image (2, 1).
            using var view = image.CreateSubRef(new Rect(2, 1, 3, 2));
            view.SetPixel(0, 0, new BGR_8U(1, 2, 3));
            Assert.Equal(new BGR_8U(1, 2, 3), image.GetPixel<BGR_8U>(2, 1));
        }

        [Fact]
        public void SavesAndLoadsBmpFile()
        {
            // Unaligned 15-byte rows check that saving and loading keep the pixel bytes even
            // though BMP pads its rows to 4 bytes.
            using var image = Pattern(5, 3, PixelFormatInfo.BGR_8U, false);
            var file = Path.Combine(_dir, "a.bmp");
            image.SaveToFile(file, BitmapFileEncoder.Instance);
            using var loaded = FileHelper.LoadBitmapFile(file, true);
            Assert.Equal(image.ToBytes(), loaded.ToBytes());

            using var gray = Pattern(5, 3, PixelFormatInfo.Gray_8U);
            var grayFile = Path.Combine(_dir, "g.bmp");
            gray.SaveToBitmapFile(grayFile);
            using var grayLoaded = FileHelper.LoadBitmapFile(grayFile, false);
            Assert.Equal(gray.ToBytes(), grayLoaded.ToBytes());
        }

        [Fact]
        public void SavesAndLoadsRawFile()
        {
            using var image = Pattern(5, 4, PixelFormatInfo.Gray_16U);
            var file = Path.Combine(_dir, "Full.raw");
            // The raw file holds only pixels; width, height and format go into a separate .info
            // file beside it.
            image.SaveLBTRawFile(file);
            var info = LBTRawFile.ParseInfoFile(file + ".info");
            Assert.Equal((5, 4, PixelFormatInfo.Gray_16U), (info.Width, info.Height, info.PixelFormat));
            // 5 pixels × 2 bytes × 4 rows = 40 bytes, so the rows are stored without the padding
            // the aligned image has in memory.
            Assert.Equal(5 * 2 * 4, new FileInfo(file).Length);
            using var loaded = FileHelper.LoadLBTRawFile(file);
            Assert.Equal(image.ToBytes(), loaded.ToBytes());
            using var reader = FileHelper.OpenLBTRawFileStream(file);
            // The test expects the second slice of a 3-row split to start at row 3, so the slice's
            // row 0 is the image's last row.
            using var slice = reader.CloneData(reader.GetRect().SliceY(3)[1]);
            Assert.Equal(image.GetPixel<Gray_16U>(4, 3), slice.GetPixel<Gray_16U>(4, 0));
        }

        [Fact]
        public void TurnsImageIntoGdiBitmapAndBack()
        {
            using var image = Pattern(6, 3, PixelFormatInfo.BGRA_8U);
            image.SetPixel(5, 2, new BGRA_8U(10, 20, 30, 255));
            // ToBitmap copies into a GDI bitmap, and GetPixel reports ARGB, so the stored B, G, R
            // = 10, 20, 30 reads back as (255, 30, 20, 10).
            using var bitmap = image.ToBitmap();
            Assert.Equal(System.Drawing.Color.FromArgb(255, 30, 20, 10), bitmap.GetPixel(5, 2));
            using var back = bitmap.CloneData();
            Assert.Equal(PixelFormatInfo.BGRA_8U, back.PixelFormat);
            Assert.Equal(image.ToBytes(), back.ToBytes());
        }

        [Fact]
        public void SharesA24BitImageAsGdiBitmapWithItsPixels()
        {
            using var image = Pattern(7, 3, PixelFormatInfo.BGR_8U);
            image.SetPixel(6, 2, new BGR_8U(10, 20, 30));
            // AsBitmap wraps the image's own memory; width 7 gives 21-byte rows padded to 24, a
            // multiple of 4 as GDI strides must be.
            using var bitmap = image.AsBitmap();
            Assert.Equal(System.Drawing.Color.FromArgb(255, 30, 20, 10), bitmap.GetPixel(6, 2));
            using var back = bitmap.CloneData();
            Assert.Equal(image.ToBytes(), back.ToBytes());
        }

        [Fact]
        public void RunsOpenCvOperations()
        {
            using var image = Pattern(8, 4, PixelFormatInfo.Gray_8U);
            // A horizontal flip maps x to 7 − x on an image 8 pixels wide.
            using var flipped = image.CvFlip(FlipType.Horizontal);
            Assert.Equal(image.GetPixel<Gray_8U>(0, 2), flipped.GetPixel<Gray_8U>(7, 2));
            using var resized = image.CvResize(4, 2);
            Assert.Equal((4, 2, PixelFormatInfo.Gray_8U), (resized.Width, resized.Height, resized.PixelFormat));
            // Binary threshold at 20: pixel (7, 1) = 17 becomes 0 and pixel (1, 2) = 21 becomes
            // 255.
            using var thresh = image.CvThresh(20, 255, OpenCvSharp.ThresholdTypes.Binary);
            Assert.Equal(0, thresh.GetPixel<Gray_8U>(7, 1).Gray);
            Assert.Equal(255, thresh.GetPixel<Gray_8U>(1, 2).Gray);
        }

        [Fact]
        public void SavesJpegThroughWic()
        {
            using var image = new BitmapData(16, 8, PixelFormatInfo.BGR_8U);
            // A flat color keeps JPEG losses small, so the ranges below can stay close to B = 200
            // and R = 50.
            image.Clear(new BGR_8U(200, 100, 50));
            var file = Path.Combine(_dir, "t.jpg");
            image.WicSaveToJpegFile(file, new JpegParams(0.95f));
            var bytes = File.ReadAllBytes(file);
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
            using var loaded = new System.Drawing.Bitmap(file);
            var c = loaded.GetPixel(8, 4);
            Assert.InRange(c.B, 190, 210);
            Assert.InRange(c.R, 40, 60);
        }

        [Fact]
        public void StrideAndDataLengthFollowFormat()
        {
            // Aligned rows round up to a multiple of 4: BGR width 5 is 15 bytes, padded to 16, and
            // gray width 3 goes from 3 to 4.
            Assert.Equal(16, PixelFormatInfo.BGR_8U.GetStride(5, true));
            Assert.Equal(15, PixelFormatInfo.BGR_8U.GetStride(5, false));
            // BGRA 16-bit uses 8 bytes a pixel, so a row is 40 bytes with no padding needed, and 3
            // rows make 120.
            Assert.Equal(40L * 3, PixelFormatInfo.BGRA_16U.GetDataLength(5, 3, true));
            Assert.Equal(4, PixelFormatInfo.Gray_8U.GetStride(3, true));
            using var data = new BitmapData(5, 3, KnownFormat.Gray_32F, true);
            // Gray 32F uses 4 bytes a pixel: stride 20 and length 20 × 3 = 60.
            Assert.Equal((20, 60L), (data.Stride, data.DataLength));
        }

        [Fact]
        public void RectIntersectsInPlaceAndSubRectMustFit()
        {
            var rect = new Rect(2, 2, 10, 10);
            // Intersect changes rect itself and returns it: (2,2)-(12,12) against (8,0)-(18,5)
            // leaves left 8, top 2, right 12 and bottom 5.
            var result = rect.Intersect(new Rect(8, 0, 10, 5));
            Assert.Equal(Rect.FromLTRB(8, 2, 12, 5), rect);
            Assert.Equal(rect, result);
            Assert.True(new Rect(0, 0, 2, 2).Intersect(new Rect(5, 5, 1, 1)).IsEmpty);
            using var image = new BitmapData(4, 4, PixelFormatInfo.Gray_8U);
            // Left 2 plus width 3 reaches x = 5, beyond the 4-pixel width.
            Assert.Throws<OutOfSizeException>(() => image.CreateSubRef(new Rect(2, 2, 3, 1)));
        }

        [Fact]
        public void ConversionWithoutConverterIsRefused()
        {
            using var gray = new BitmapData(2, 2, PixelFormatInfo.Gray_8U);
            // A converter from gray 8-bit to the same format; the test expects it to have no
            // conversion, so CloneData refuses with NotSupportedException.
            using var converter = gray.CreateConverter(PixelFormatInfo.Gray_8U);
            Assert.Throws<NotSupportedException>(() => converter.CloneData());
        }
    }
}
