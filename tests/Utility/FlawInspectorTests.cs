using System;
using System.Drawing;
using System.Linq;
using FlawInspector;
using SysaLix.Imaging;
using Utility;
using Xunit;
using static Tests.Utility.TestImages;
using FlawType = DaldeZo.Common.Dto.FlawType;
using Point = System.Drawing.Point;

namespace Tests.Utility
{
    public class FlawInspectorTests
    {
        private static bool Copper(int x, int y) =>
            In(x, y, 40, 20, 30, 120) || In(x, y, 70, 70, 100, 15) || In(x, y, 120, 100, 30, 30);

        // The sample block as the camera sees it: it starts 3 px right of and 2 px above the
        // nominal (30, 30) of the CAD, with copper added where extra(x, y) and taken where hole(x, y).
        private static BitmapData Sample(Func<int, int, bool> extra, Func<int, int, bool> hole) =>
            Bgr(120, 100, (x, y) =>
            {
                bool copper = (Copper(x + 33, y + 28) || extra(x, y)) && !hole(x, y);
                return copper ? ((byte)60, (byte)120, (byte)220) : ((byte)30, (byte)50, (byte)70);
            });

        // 009's order: red channel, binarised, searched in the CAD block, then inspected.
        private static SuspectedFlaw[] FindAndInspect(BitmapData cad, BitmapData cadMask, BitmapData sampleMask,
            IBitmapData sample, out Point posInCad, out Flaw[] flaws)
        {
            using var gray = Tools.ExtractChannel(sample, 2);
            Tools.Gray2MonoRemoveWeekEdge(gray, 150, 150, 0, false, false, false, true);
            Assert.True(Algorithm.FindSuspectedFlaws(cad, cadMask, gray, sampleMask, 10, 20, 0.5f, 3, 3, 0, false, 20,
                false, out posInCad, out _, out var suspected, out var subOffset).Success);
            flaws = Array.Empty<Flaw>();
            if (suspected.Length > 0)
                Algorithm.Inspect(cad, cadMask, gray, suspected, new InspectParams(), posInCad, 3, 20, out flaws,
                    subOffset, false, false, null, 0, new int[5], true);
            return suspected;
        }

        [Fact]
        public void FindsAndInspectsTheFlawsOfABlock()
        {
            using var cadImage = Gray(200, 160, (x, y) => Copper(x, y) ? (byte)255 : (byte)0);
            var whole = new OutBox { ROI = new Rectangle(0, 0, 200, 160) };
            BitmapData cad = null, cadMask = null, sampleMask = null;
            PointF center = default;
            float angle = 0;
            // The CAD block around the sample block (30, 30, 120x100) with a masked square at (140, 50).
            Algorithm.GetBlockFromCad(whole, new Rectangle(30, 30, 120, 100), cadImage, whole,
                new[] { new Poly { Verts = new[] { new Point(0, 0), new Point(200, 0), new Point(200, 160), new Point(0, 160) } } },
                new[] { new Poly { Verts = new[] { new Point(135, 45), new Point(155, 45), new Point(155, 65), new Point(135, 65) } } },
                10, ref cad, ref cadMask, ref sampleMask, ref center, ref angle);
            Assert.Equal(new Size(140, 120), new Size(cad.Width, cad.Height));
            Assert.Equal(255, At(cad, 20, 30)); // CAD (40, 50)

            // Residue on the base at (50, 80), a pinhole in the pad at (98, 80), and residue in
            // the masked square at (105, 20).
            using var flawed = Sample((x, y) => In(x, y, 50, 80, 6, 6) || In(x, y, 105, 20, 6, 6), (x, y) => In(x, y, 98, 80, 4, 4));
            var suspected = FindAndInspect(cad, cadMask, sampleMask, flawed, out var pos, out var flaws);
            Assert.Equal(new Point(13, 8), pos);
            Assert.Equal(2, suspected.Length);
            var residue = flaws.Single(f => f.Type == FlawType.残铜);
            Assert.Equal(new PointF(53, 83), new PointF(residue.FlawX, residue.FlawY));
            Assert.Equal(36f, residue.FlawValue);
            var pinhole = flaws.Single(f => f.Type == FlawType.线路针孔);
            Assert.Equal(new PointF(13 + 100, 8 + 82), new PointF(pinhole.BlockCadX, pinhole.BlockCadY));
            Assert.Equal(2, flaws.Length);

            using var clean = Sample((x, y) => false, (x, y) => false);
            Assert.Empty(FindAndInspect(cad, cadMask, sampleMask, clean, out pos, out flaws));
            Assert.Equal(new Point(13, 8), pos);
        }
    }
}
