/*
 * Draws small scenes and checks Tools' image operations against exact expected geometry. These
 * cover colour layer extraction, outer box and angle, cropping and rotation, erode and expand,
 * vertical skew, and gray-to-mono thresholding with weak edges. Each expected value comes from the
 * rectangles drawn in the scene. Gray2MonoRemoveWeekEdge is checked row by row through a text
 * picture.
 */
using System;
using System.Drawing;
using SysaLix.Imaging;
using Utility;
using Xunit;
using static Tests.Utility.TestImages;

namespace Tests.Utility
{
    public class ToolsTests
    {
        [Fact]
        public void ImageToolsCropTurnMorphFindAndSkew()
        {
            // A copper-coloured 60x40 block and a blue square on black.
            using var dib = Bgr(120, 80, (x, y) =>
                In(x, y, 20, 15, 60, 40) ? ((byte)60, (byte)120, (byte)220)
                : In(x, y, 90, 50, 16, 16) ? ((byte)220, (byte)60, (byte)30)
                : ((byte)0, (byte)0, (byte)0));
            using var layer = new BitmapData(120, 80, PixelFormatInfo.Gray_8U, true);
            // The block's colour 60,120,220 is passed with 30,30,30. The test expects the block's
            // pixels set and the blue square's pixels cleared.
            Tools.getLayerFromDIB(dib, layer, 60, 120, 220, 30, 30, 30, false);
            Assert.NotEqual(0, At(layer, 50, 35));
            Assert.Equal(0, At(layer, 97, 57));

            // The outer box must be exactly the drawn 60x40 block, with angle 0.
            Assert.True(Tools.getOutBox(layer.Scan0, 120, layer.Stride, 80, 50, out var box, out var angle));
            Assert.Equal(new Rectangle(20, 15, 60, 40), box);
            Assert.Equal(0f, angle, 2);

            // Cropping at (18, 13) moves the block to (2, 2)..(61, 41) in the crop, since 79 - 18
            // = 61 and 54 - 13 = 41.
            using var crop = layer.getSubGray(new Rectangle(18, 13, 64, 44));
            Assert.Equal(0, At(crop, 1, 1));
            Assert.NotEqual(0, At(crop, 2, 2));
            Assert.NotEqual(0, At(crop, 61, 41));

            using var turned = layer.getSubGray(new Rectangle(0, 0, 120, 80), 30f);
            Tools.getOutBox(turned.Scan0, 120, turned.Stride, 80, 50, out var turnedBox, out var turnedAngle);
            // After turning by 30 degrees, the box reports -30 and keeps about the block's size.
            Assert.Equal(-30f, turnedAngle, 0);
            Assert.InRange(turnedBox.Width, 58, 62);
            Assert.InRange(turnedBox.Height, 38, 42);

            Tools.erode(layer.Scan0, 120, layer.Stride, 80, 2);
            Tools.getOutBox(layer.Scan0, 120, layer.Stride, 80, 50, out box, out _);
            // Eroding by 2 takes 2 pixels from each side: 20 + 2 = 22 and 60 - 4 = 56.
            Assert.Equal(new Rectangle(22, 17, 56, 36), box);
            // Expanding by 2 restores the original box exactly.
            Tools.expand(layer.Scan0, 120, layer.Stride, 80, 2);
            Tools.getOutBox(layer.Scan0, 120, layer.Stride, 80, 50, out box, out _);
            Assert.Equal(new Rectangle(20, 15, 60, 40), box);

            // A lift of 12 over the width moves column x down by 12 * x / 120 rows.
            using var skewed = new BitmapData(120, 80, PixelFormatInfo.BGR_8U, true);
            Tools.skewVerticalDIB(dib.Scan0, 120, dib.Stride, 80, 0, 80, 12f, skewed.Scan0, 120, skewed.Stride, 80);
            // Column 20 moves by 12 * 20 / 120 = 2, so the block's top row 15 lands on row 17. The
            // red channel there is 220.
            Assert.Equal(220, At(skewed, 20, 17, 2));
            // Column 70 moves by 7, so the block spans rows 22..61: row 20 is above it and row 62
            // is below it.
            Assert.Equal(0, At(skewed, 70, 20, 2));
            Assert.Equal(220, At(skewed, 70, 23, 2));
            Assert.Equal(0, At(skewed, 70, 62, 2));
        }

        // Copper (200) at 10..14, weak pixels (120) beside it at 15..18 and apart at 25..27.
        private static string Mono(int thresh2, bool keepWeekResidual, bool removeResidualAtExtendBorder)
        {
            // The strong threshold is 150, so only pixels 10..14 count as strong by themselves.
            using var gray = Gray(32, 3, (x, y) => x >= 10 && x <= 14 ? (byte)200 : x >= 15 && x <= 18 || x >= 25 && x <= 27 ? (byte)120 : (byte)30);
            Tools.Gray2MonoRemoveWeekEdge(gray, 150, thresh2, 3, keepWeekResidual, removeResidualAtExtendBorder);
            var row = new char[32];
            // 255 is drawn as '#', 0 as '.', and any other value as '?'.
            for (int x = 0; x < 32; x++) row[x] = At(gray, x, 1) == 255 ? '#' : At(gray, x, 1) == 0 ? '.' : '?';
            return new string(row);
        }

        [Fact]
        public void WeakPixelsCountWithinTheExtendedEdgeOnly()
        {
            // The expected rows show weak pixels kept only up to 3 beyond the strong run (15..17),
            // with the separate group 25..27 dropped.
            Assert.Equal("..........########..............", Mono(100, false, false));
            // With residuals kept, all of 15..18 and the separate group survive.
            Assert.Equal("..........#########......###....", Mono(100, true, false));
            // Removing residuals at the extension border clears pixel 18 but leaves 25..27.
            Assert.Equal("..........########.......###....", Mono(100, true, true));
            // At thresh2 150, the 120-valued pixels fall below both thresholds, leaving only
            // 10..14.
            Assert.Equal("..........#####.................", Mono(150, true, false));
        }
    }
}
