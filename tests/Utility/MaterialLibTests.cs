/*
 * Builds two board layers in a MaterialLib and checks that a camera-like sample is matched to the
 * right layer. Each layer is a gray thumbnail with a board, drill holes and a label of bars. The
 * sample draws layer A's thumbnail in colour, turned by 180 degrees. ClassifySample must pick
 * boardA/top with the correct angle and high board and label scores. SpecifySample must score the
 * true rotation higher than the upright one, and a board of another shape must fail
 * classification.
 */
using System.Drawing;
using System.Threading;
using SysaLix.Imaging;
using Utility;
using Xunit;
using static Tests.Utility.TestImages;

namespace Tests.Utility
{
    public class MaterialLibTests
    {
        // A 180x120 board at (30, 30) of a 240x180 thumbnail, with two drill holes and a label of
        // bars on a dark field; the layers differ in where the holes and bars are.
        private static BitmapData Thumbnail(int[] holes, int[] bars) => Gray(240, 180, (x, y) =>
        {
            // Pixels outside the board rectangle are 0, so the background reads as dark.
            if (!In(x, y, 30, 30, 180, 120)) return 0;
            // holes holds x,y pairs, and each pair cuts a 14x14 dark hole.
            for (int i = 0; i < holes.Length; i += 2)
                if (In(x, y, holes[i], holes[i + 1], 14, 14)) return 0;
            // Each bar is 6x20 at x = 140 + offset and y = 115, which lies inside the 60x30 label
            // field at (140, 110).
            foreach (var bar in bars)
                if (In(x, y, 140 + bar, 115, 6, 20)) return 255;
            // Label pixels that are not bars are 0, and the rest of the board is 152.
            return In(x, y, 140, 110, 60, 30) ? (byte)0 : (byte)152;
        });

        /// <summary>
        /// The rectangle (140, 110, 60, 30) is the label field drawn by Thumbnail, and
        /// OutBoxThumbnail is its board rectangle. The name combines with "top" into the FullName
        /// that the test checks, "boardA/top".
        /// </summary>
        private static LayerItem Layer(string name, int[] holes, int[] bars) =>
            new LayerItem(name, "top", null, Thumbnail(holes, bars), new Rectangle(140, 110, 60, 30), true)
            {
                OutBoxThumbnail = new Rectangle(30, 30, 180, 120),
                LayerColor = new CopperLayerColor { V3 = 80 },
            };

        // The board as the camera sees it, turned by 180 degrees: red-brown board, white bars,
        // black holes and background.
        private static BitmapData Sample(int[] holes, int[] bars)
        {
            using var thumb = Thumbnail(holes, bars);
            // Reading the thumbnail at (239 - x, 179 - y) turns it by 180 degrees, so sample pixel
            // (0, 0) takes thumbnail pixel (239, 179). The tuples are in B, G, R order.
            return Bgr(240, 180, (x, y) => At(thumb, 239 - x, 179 - y) switch
            {
                0 => ((byte)0, (byte)0, (byte)0),
                255 => ((byte)230, (byte)230, (byte)250),
                _ => ((byte)60, (byte)90, (byte)150),
            });
        }

        [Fact]
        public void ClassifiesAndSpecifiesASampleAmongTheLayers()
        {
            // The holes are at (50, 50) and (60, 120), with bars at offsets 4, 12, 24 and 40.
            // Layer B differs in both.
            int[] holesA = { 50, 50, 60, 120 }, barsA = { 4, 12, 24, 40 };
            using var lib = new MaterialLib(new[] { 2 });
            Assert.True(lib.TryAddOrUpdateLayer(Layer("boardA", holesA, barsA)));
            Assert.True(lib.TryAddOrUpdateLayer(Layer("boardB", new[] { 100, 60, 60, 110 }, new[] { 8, 30, 34, 50 })));
            using var sample = Sample(holesA, barsA);

            var classified = lib.ClassifySample(sample, 50, null, false, null, CancellationToken.None);
            Assert.True(classified.Success, classified.Message);
            var result = classified.Data;
            Assert.Equal("boardA/top", result.CoefMatchResult[0].FullName);
            // Any second candidate must score strictly lower than the first.
            Assert.True(result.CoefMatchResult.Count < 2 || result.CoefMatchResult[1].CoefMatchRate < result.CoefMatchResult[0].CoefMatchRate);
            Assert.Equal("boardA/top", result.FullName);
            // Because the sample is turned, the reported board angle must be 180 to one decimal
            // place.
            Assert.Equal(180f, result.OutBoxAngle, 1);
            Assert.Equal(new Rectangle(30, 30, 180, 120), result.OutBoxThumbnail);
            Assert.True(result.BoardMatch > 0.9f, $"board {result.BoardMatch}");
            Assert.True(result.LabelMatch > 0.9f, $"label {result.LabelMatch}");

            var turned = lib.SpecifySample(sample, 50, "boardA/top", SpecifiedRotation.Rotation180, null, CancellationToken.None);
            var upright = lib.SpecifySample(sample, 50, "boardA/top", SpecifiedRotation.Rotation0, null, CancellationToken.None);
            Assert.True(turned.Success && upright.Success);
            // Naming the true 180-degree rotation must give a higher board score than forcing an
            // upright match.
            Assert.True(turned.Data.BoardMatch > upright.Data.BoardMatch);

            // A narrow board of another size is none of the layers.
            using var other = Bgr(240, 180, (x, y) => In(x, y, 90, 20, 60, 140) ? ((byte)60, (byte)90, (byte)150) : ((byte)0, (byte)0, (byte)0));
            var none = lib.ClassifySample(other, 50, null, false, null, CancellationToken.None);
            // The 60x140 board does not fit either 180x120 layer, so classification fails with
            // "NoBoardMatch" and leaves FullName null.
            Assert.False(none.Success);
            Assert.Equal("NoBoardMatch", none.Message);
            Assert.Null(none.Data.FullName);
        }
    }
}
