/*
 * Draws a 25x25-module code-like pattern into an 8-bit indexed bitmap and checks what Caller
 * reports for it. Caller.scan must find exactly one code, with content starting "25x25:" and
 * corners at the pattern's outer edges. scanLBTQRCode must locate one code at the pattern's
 * centre, with the module size as its dot interval. Caller.buildEnv is called before either scan.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SysaLix.SuperQRCode;
using Xunit;

namespace Tests.Utility
{
    public class SuperQRCodeTests
    {
        // A 25x25-module code-like pattern (three finder squares, random modules) of 6 px modules
        // at (30, 30) of a white 8-bit gray bitmap.
        private static Bitmap CodeImage()
        {
            // The fixed seed makes the random modules, and so the decoded content, the same on
            // every run.
            var random = new Random(7);
            // The size is 210 = 30 margin + 25 modules * 6 px + 30 margin.
            var bitmap = new Bitmap(210, 210, PixelFormat.Format8bppIndexed);
            var palette = bitmap.Palette;
            // A gray ramp palette makes each index byte also its gray level.
            for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
            bitmap.Palette = palette;
            var data = bitmap.LockBits(new Rectangle(0, 0, 210, 210), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // The buffer is sized by Stride, because rows may be padded past 210 bytes.
            var pixels = new byte[data.Stride * 210];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = 235;
            for (int my = 0; my < 25; my++)
            for (int mx = 0; mx < 25; mx++)
            {
                // fx and fy give the module's place inside a 7x7 finder. For example, mx = 20
                // gives fx = 2.
                int fx = mx < 7 ? mx : mx - 18, fy = my < 7 ? my : my - 18;
                // Finders sit in three corners only, with the bottom-right corner left out.
                bool finder = (mx < 7 || mx >= 18) && (my < 7 || my >= 18) && !(mx >= 18 && my >= 18);
                // A finder module is dark on the outer ring (0 or 6) or in the 3x3 core (2..4).
                // That leaves a light ring at 1 and 5.
                bool dark = finder
                    ? fx == 0 || fy == 0 || fx == 6 || fy == 6 || (fx >= 2 && fx <= 4 && fy >= 2 && fy <= 4)
                    : !(mx < 8 && my < 8 || mx >= 17 && my < 8 || mx < 8 && my >= 17) && random.Next(2) == 0;
                if (!dark) continue;
                for (int y = 0; y < 6; y++)
                for (int x = 0; x < 6; x++)
                    pixels[(30 + my * 6 + y) * data.Stride + 30 + mx * 6 + x] = 20;
            }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        [Fact]
        public void ScanLocatesTheCode()
        {
            using var image = CodeImage();
            Caller.buildEnv();
            Assert.True(Caller.scan(image, out var codes));
            var code = Assert.Single(codes);
            Assert.StartsWith("25x25:", code.Content);
            // The corners are 30 and 180 = 30 + 25 * 6, the outer edges of the drawn modules.
            Assert.Equal(new[] { new Point(30, 30), new Point(180, 30), new Point(180, 180), new Point(30, 180) }, code.Verts);

            Assert.True(Caller.scanLBTQRCode(image, 0, out var located));
            var one = Assert.Single(located);
            // The centre is 30 + 75 = 105 on both axes. The dot interval matches the 6 px module.
            Assert.Equal(new PointF(105, 105), one.Pix);
            Assert.Equal(6f, one.DotInteval);
        }
    }
}
