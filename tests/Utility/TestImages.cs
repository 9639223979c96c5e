/*
 * Test helpers that fill bitmaps pixel by pixel from a function, read single bytes back and test
 * rectangle membership. The tests draw scenes with Gray or Bgr and check results with At and In.
 */
using System;
using SysaLix.Imaging;

namespace Tests.Utility
{
    /// <summary>
    /// Images drawn by the tests: gray (Gray_8U) and colour (BGR_8U) bitmaps from a pixel function.
    /// </summary>
    internal static class TestImages
    {
        /// <summary>
        /// Calls pixel(x, y) once for each pixel and stores the byte it returns.
        /// </summary>
        public static unsafe BitmapData Gray(int width, int height, Func<int, int, byte> pixel)
        {
            var data = new BitmapData(width, height, PixelFormatInfo.Gray_8U, true);
            for (int y = 0; y < height; y++)
            {
                // Each row starts at Scan0 + y * Stride, because rows may be longer than width
                // bytes.
                var row = (byte*)data.Scan0 + y * data.Stride;
                for (int x = 0; x < width; x++) row[x] = pixel(x, y);
            }
            return data;
        }

        public static unsafe BitmapData Bgr(int width, int height, Func<int, int, (byte B, byte G, byte R)> pixel)
        {
            var data = new BitmapData(width, height, PixelFormatInfo.BGR_8U, true);
            for (int y = 0; y < height; y++)
            {
                var row = (byte*)data.Scan0 + y * data.Stride;
                for (int x = 0; x < width; x++)
                {
                    // Each pixel takes 3 bytes, stored in blue, green, red order.
                    var (b, g, r) = pixel(x, y);
                    row[x * 3] = b;
                    row[x * 3 + 1] = g;
                    row[x * 3 + 2] = r;
                }
            }
            return data;
        }

        /// <summary>
        /// Reads the byte at the given channel. For BGR_8U data, channel 2 is red.
        /// </summary>
        public static unsafe byte At(IBitmapData data, int x, int y, int channel = 0) =>
            ((byte*)data.Scan0)[y * data.Stride + x * data.BytesPerPixel + channel];

        /// <summary>
        /// The rectangle is half-open: In(x, y, 20, 15, 60, 40) covers x 20..79 and y 15..54.
        /// </summary>
        public static bool In(int x, int y, int left, int top, int width, int height) =>
            x >= left && x < left + width && y >= top && y < top + height;
    }
}
