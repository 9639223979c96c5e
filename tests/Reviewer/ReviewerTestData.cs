/*
 * Writes to disk a finished inspection lot of two board sides, plus the matching material library
 * entries, for tests that read them back. Create runs WriteSide once per side. Each side gets its
 * inspection and detection JSON, one JPEG per 1000 x 750 block cut from a drawn 2000 x 1500 board,
 * and a 200 x 150 thumbnail. Under MaterialLib/M1/<layer> it also gets a material config and a
 * gray CAD thumbnail. FlawPosition is the one source of flaw coordinates: it fills the flaw list
 * and places the drawn dots, so tests can compute expected positions from it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.Core.Dto;
using Newtonsoft.Json;

namespace Tests.Reviewer
{
    /// <summary>
    /// A lot of one board as the inspector leaves it (Results/LOT-001/0001-A with 12 flaws, 0001-B
    /// with 3: inspection.json, detection.json, thumbnail.jpg, one .jpg per 1000 x 750 block of a
    /// 2000 x 1500 image) and the material library with each layer's 200 x 150 CAD thumbnail.
    /// </summary>
    public static class ReviewerTestData
    {
        public const string Lot = "LOT-001";
        /// <summary>
        /// Written into both detection.json and MaterialConfig.json, so the two files agree.
        /// </summary>
        public const float PixelSize = 5;

        public static string Results(string root) => Path.Combine(root, "Results", Lot);
        public static string MaterialLib(string root) => Path.Combine(root, "MaterialLib");

        public static void Create(string root)
        {
            // Both sides use the same positions, so side B's three flaws are side A's first three.
            WriteSide(root, "0001-A", "Top", 12);
            WriteSide(root, "0001-B", "Bottom", 3);
        }

        /// <summary>
        /// Flaw i sits at (150 + 450 (i % 4), 120 + 400 (i / 4)) on the board, sample and CAD alike.
        /// </summary>
        public static PointF FlawPosition(int i) => new PointF(150 + 450 * (i % 4), 120 + 400 * (i / 4));

        private static void WriteSide(string root, string id, string layer, int flawCount)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Results(root), id)).FullName;
            var data = new InspectionData { InspectionStatus = InspectionStatus.Finished };
            // The 2 x 2 grid tiles the board exactly: block (row 1, col 1) covers x 1000..1999 and
            // y 750..1499.
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 2; col++)
                    data.GridDataList.Add(new GridData2
                    {
                        RowIndex = row, ColIndex = col, GlobalX = col * 1000, GlobalY = row * 750, Width = 1000, Height = 750,
                        GlobalRect = new Rectangle(col * 1000, row * 750, 1000, 750), Flaws = new List<FlawItem>(),
                    });
            // Types repeat every four flaws through i % 4, and FlawValue is 10 + i, so flaw 5 has
            // the second type and value 15.
            var types = new[] { FlawType.开路, FlawType.短路, FlawType.残铜, FlawType.线路针孔 };
            for (int i = 0; i < flawCount; i++)
            {
                var pos = FlawPosition(i);
                // Integer division snaps each flaw to its block's corner: flaw 6 at (1050, 520)
                // gives origin (1000, 0) and SamplePos (50, 520); flaw 11 at (1500, 920) gives
                // (1000, 750) and (500, 170).
                var origin = new Point((int)pos.X / 1000 * 1000, (int)pos.Y / 750 * 750);
                data.Flaws.Add(new FlawItem
                {
                    Index = i, FlawType = types[i % types.Length], FlawValue = 10 + i, BlockId = origin,
                    GlobalPos = pos, GlobalCADPos = pos, SamplePos = new PointF(pos.X - origin.X, pos.Y - origin.Y),
                });
            }
            File.WriteAllText(Path.Combine(folder, "inspection.json"), JsonConvert.SerializeObject(data));
            File.WriteAllText(Path.Combine(folder, "detection.json"), JsonConvert.SerializeObject(
                new DetectionData { MaterialName = "M1", LayerName = layer, PixelSize = PixelSize, DetectionStatus = DetectionStatus.Finished }));

            using (var board = new Bitmap(2000, 1500, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(board))
                {
                    g.Clear(Color.DarkGreen);
                    // Copper lines are 40 px thick at y = 120, 520, 920 and 1320. Side A's flaws
                    // use only rows 0..2, at y 120, 520 and 920, so every flaw dot sits on copper.
                    using (var copper = new Pen(Color.Orange, 40))
                        for (int y = 120; y < 1500; y += 400)
                            g.DrawLine(copper, 0, y, 2000, y);
                    // Each flaw is a 16 px black dot centred on the same point written as its
                    // GlobalPos.
                    for (int i = 0; i < flawCount; i++)
                        g.FillEllipse(Brushes.Black, FlawPosition(i).X - 8, FlawPosition(i).Y - 8, 16, 16);
                }
                foreach (var block in data.GridDataList)
                    using (var image = board.Clone(block.GlobalRect, PixelFormat.Format24bppRgb))
                        image.Save(Path.Combine(folder, block.GetId() + ".jpg"), ImageFormat.Jpeg);
                // Scaling 2000 x 1500 down to 200 x 150 is a tenth on each axis.
                using (var thumbnail = new Bitmap(board, 200, 150))
                    thumbnail.Save(Path.Combine(folder, "thumbnail.jpg"), ImageFormat.Jpeg);
            }

            var material = Directory.CreateDirectory(Path.Combine(MaterialLib(root), "M1", layer)).FullName;
            // The outbox covers the whole 2000 x 1500 board, the same extent as the block grid.
            new MaterialConfigData { MaterialName = "M1", LayerName = layer, PixelSize = PixelSize, Outbox = new Rectangle(0, 0, 2000, 1500) }
                .SaveToJsonFile(Path.Combine(material, "MaterialConfig.json"));
            WriteCadThumbnail(Path.Combine(material, "Thumbnail.bmp"));
        }

        /// <summary>
        /// 8-bit gray CAD thumbnail: copper lines (255) on the base (0).
        /// </summary>
        private static void WriteCadThumbnail(string file)
        {
            using (var cad = new Bitmap(200, 150, PixelFormat.Format8bppIndexed))
            {
                var palette = cad.Palette;
                // GDI+ returns a copy from Palette, so the gray ramp is filled in and then
                // assigned back; index i then shows gray level i.
                for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                cad.Palette = palette;
                var bits = cad.LockBits(new Rectangle(0, 0, 200, 150), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                // The buffer is one stride long; any bytes past x = 199 stay zero as row padding.
                var row = new byte[bits.Stride];
                for (int y = 0; y < 150; y++)
                {
                    // Rows where (y + 388) % 40 is below 4 are copper, that is y = 12..15, 52..55,
                    // 92..95 and 132..135, near a tenth of the board's line rows. The +400 keeps
                    // the left operand positive for y below 12, so % never gives a negative.
                    for (int x = 0; x < 200; x++) row[x] = (byte)((y - 12 + 400) % 40 < 4 ? 0xFF : 0);
                    Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, bits.Stride);
                }
                // UnlockBits commits the copied rows to the bitmap before it is saved.
                cad.UnlockBits(bits);
                cad.Save(file, ImageFormat.Bmp);
            }
        }
    }
}
