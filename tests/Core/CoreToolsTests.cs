/*
 * Exercises DaldeZo.Core's image and data helpers. These are ImagePool renting and recycling
 * fixed-size buffers, BMP encoding, colour extraction into a grey layer followed by LUT
 * conversion, and DrillDataTool. DrillDataTool is tested writing drill records as raw binary and
 * reading them back as records, as an int parameter array and from JSON. Each test builds its
 * input in memory or in a temporary file and checks exact pixels or values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using SysaLix.Imaging;
using Xunit;

namespace Tests.Core
{
    public class CoreToolsTests
    {
        [Fact]
        public void Image_pool_rents_takes_disposed_buffers_back_and_gives_up_when_cancelled()
        {
            // A pool of two 64x32 BGR buffers.
            using (var pool = new ImagePool(2, 64, 32, PixelFormatInfo.BGR_8U))
            {
                Assert.True(pool.TryGet(out var first, CancellationToken.None));
                Assert.True(pool.TryGet(out var second, CancellationToken.None));
                Assert.NotSame(first, second);
                Assert.Equal(2, pool.RentCount);
                Assert.Equal(64, first.Width);
                Assert.Equal(PixelFormatInfo.BGR_8U, first.PixelFormat);
                // Marks the last pixel so that the buffer can be recognised when it comes back.
                first.GetLine<BGR_8U>(31)[63] = new BGR_8U(1, 2, 3);

                using (var cts = new CancellationTokenSource(200))
                    Assert.False(pool.TryGet(out _, cts.Token));

                // Disposing a rented image returns it to the pool instead of freeing it.
                first.Dispose();
                Assert.Equal(1, pool.RentCount);
                Assert.True(pool.TryGet(out var again, CancellationToken.None));
                Assert.Same(first, again);
                // The same object comes back with its marked pixel intact, so contents are not
                // cleared when a buffer is returned.
                Assert.Equal(3, again.GetLine<BGR_8U>(31)[63].R);
            }
        }

        [Fact]
        public void Image_encoder_writes_a_bmp_of_the_image()
        {
            using (var image = new BitmapData(5, 3, PixelFormatInfo.Gray_8U, true))
            {
                image.GetLine<Gray_8U>(0)[0] = new Gray_8U(255);
                image.GetLine<Gray_8U>(2)[4] = new Gray_8U(90);
                var bytes = image.EncodeBmp();
                Assert.Equal((byte)'B', bytes[0]);
                Assert.Equal((byte)'M', bytes[1]);
                using (var bmp = new Bitmap(new MemoryStream(bytes)))
                {
                    Assert.Equal(new Size(5, 3), bmp.Size);
                    // Grey 255 reads back as opaque white, and grey 90 as (90, 90, 90).
                    Assert.Equal(Color.FromArgb(255, 255, 255, 255), bmp.GetPixel(0, 0));
                    Assert.Equal(Color.FromArgb(255, 90, 90, 90), bmp.GetPixel(4, 2));
                }
            }
        }

        [Fact]
        public void Colour_extract_finds_the_layer_and_the_lut_colours_it()
        {
            // Left half copper-coloured (B 40, G 120, R 200), right half blue board.
            using (var sample = new BitmapData(20, 10, PixelFormatInfo.BGR_8U, true))
            {
                for (int y = 0; y < sample.Height; y++)
                {
                    var row = sample.GetLine<BGR_8U>(y);
                    for (int x = 0; x < row.Length; x++)
                        row[x] = x < 10 ? new BGR_8U(40, 120, 200) : new BGR_8U(200, 40, 40);
                }

                // The target is the copper colour with a tolerance of 10 on each channel. The blue
                // board is far outside that range.
                var param = new ColorExtractParam
                {
                    ColorType = ColorType.TripleChannel,
                    ColorValue1 = 40, ColorValue2 = 120, ColorValue3 = 200,
                    ErrValue1 = 10, ErrValue2 = 10, ErrValue3 = 10,
                };
                using (var layer = sample.Extract(param))
                {
                    Assert.Equal(PixelFormatInfo.Gray_8U, layer.PixelFormat);
                    // Matching pixels are expected as 120 in the layer, and others as 0.
                    Assert.Equal(120, layer.GetLine<Gray_8U>(5)[3].Gray);
                    Assert.Equal(0, layer.GetLine<Gray_8U>(5)[15].Gray);

                    // Only entry 120 is set. Every other entry stays default, so value 0 maps to
                    // an all-zero pixel.
                    var table = new BGRA_8U[256];
                    table[120] = new BGRA_8U(0, 165, 255, 255);
                    var lut = new LutMapper(table);
                    using (var shown = layer.Convert(PixelFormatInfo.BGRA_8U, lut))
                    {
                        var row = shown.GetLine<BGRA_8U>(5);
                        Assert.Equal(table[120], row[3]);
                        Assert.Equal(default(BGRA_8U), row[15]);
                    }
                    // A LutMapper built without a table is expected to give grey, with the value
                    // in every colour channel and alpha 255.
                    using (var grey = layer.Convert(PixelFormatInfo.BGRA_8U, new LutMapper()))
                        Assert.Equal(new BGRA_8U(120, 120, 120, 255), grey.GetLine<BGRA_8U>(0)[0]);
                }
            }
        }

        [Fact]
        public void Drill_data_is_written_and_read_raw_as_parameters_and_from_json()
        {
            var drills = new[]
            {
                new DrillData { HoleType = OdbLayerType.Drill, CenterX = 100, CenterY = 200, Radius = 6 },
                new DrillData { HoleType = OdbLayerType.MaskDrill, CenterX = -5, CenterY = 7, Radius = 12 },
            };
            var file = Path.Combine(Path.GetTempPath(), "drills-" + Guid.NewGuid().ToString("N") + ".bin");
            DrillDataTool.Save(drills, file);
            // Two records take 32 bytes, 16 bytes each.
            Assert.Equal(32, new FileInfo(file).Length);
            Assert.Equal(drills, DrillDataTool.Load(file));
            // Gives four ints per hole, with the hole type first as its number: Drill is 10 and
            // MaskDrill is 11.
            Assert.Equal(new[] { 10, 100, 200, 6, 11, -5, 7, 12 }, DrillDataTool.LoadParamArray(file, out var count));
            Assert.Equal(2, count);

            // LayerType 10 is Drill, and the fractional centre 100.4, 199.6 is expected to come
            // out as 100, 200, with width 5.6 giving radius 6. The result must equal the first
            // record.
            File.WriteAllText(file, "[{\"Width\": 5.6, \"Height\": 5.6, \"Angle\": 0, \"LayerColorIndex\": 3, " +
                                    "\"Center\": {\"X\": 100.4, \"Y\": 199.6}, \"LayerType\": 10}]");
            Assert.Equal(new[] { drills[0] }, DrillDataTool.FromJsonFile(file));
        }
    }
}
