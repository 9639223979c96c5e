/*
 * Runs a Canvas bound to a Surface control that fills a 400 x 300 form, and checks what it draws
 * and how it reacts to the mouse. Each test builds layers and objects, then either renders to a
 * file and samples its pixels, or raises mouse events through Surface so the selected tool acts.
 * It then checks selection, object positions, scale or the created objects. xUnit makes a new
 * instance, and so a fresh form and canvas, for each test, and Dispose frees them. Near and Click
 * are shared by the tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.CanvasTools;
using SysaLix.EasyCanvas.CreationTools;
using SysaLix.EasyCanvas.Objects;
using SysaLix.EasyCanvas.Tools;
using Xunit;

namespace Tests.Canvas
{
    /// <summary>
    /// Canvas tests open windows and read the screen, so they run alone.
    /// </summary>
    [CollectionDefinition("Canvas windows", DisableParallelization = true)]
    public class CanvasWindows
    {
    }

    /// <summary>
    /// A control whose mouse events the tests raise.
    /// </summary>
    public class Surface : Control
    {
        /// <summary>
        /// Builds one event with click count 1 and wheel delta 0 and calls the protected handler
        /// directly, so no real input or focus is needed. Any kind other than "down" or "up" counts
        /// as a move.
        /// </summary>
        public void Mouse(string kind, MouseButtons button, int x, int y)
        {
            var e = new MouseEventArgs(button, 1, x, y, 0);
            switch (kind)
            {
                case "down": OnMouseDown(e); break;
                case "up": OnMouseUp(e); break;
                default: OnMouseMove(e); break;
            }
        }

        /// <summary>
        /// Hovers at the start with no button, presses, passes the integer midpoint and releases at
        /// the end, so tools that track motion see an in-between position. For example, (60,60) to
        /// (90,100) passes through (75,80).
        /// </summary>
        public void Drag(MouseButtons button, Point from, Point to)
        {
            Mouse("move", MouseButtons.None, from.X, from.Y);
            Mouse("down", button, from.X, from.Y);
            Mouse("move", button, (from.X + to.X) / 2, (from.Y + to.Y) / 2);
            Mouse("move", button, to.X, to.Y);
            Mouse("up", button, to.X, to.Y);
        }
    }

    [Collection("Canvas windows")]
    public class CanvasLibraryTests : IDisposable
    {
        /// <summary>
        /// The form sits at the screen origin with a fixed client size, so the surface docked
        /// inside it has a known pixel area.
        /// </summary>
        private readonly Form _form = new Form { ClientSize = new Size(400, 300), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
        private readonly Surface _surface = new Surface { Dock = DockStyle.Fill };
        private readonly SysaLix.EasyCanvas.Canvas _canvas;

        public CanvasLibraryTests()
        {
            // The surface joins the form before the canvas is made. Show and DoEvents let the
            // window create its handle and take its size before a test runs.
            _form.Controls.Add(_surface);
            _canvas = new SysaLix.EasyCanvas.Canvas(_surface);
            _form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            // The canvas goes before the form that owns its surface.
            _canvas.Dispose();
            _form.Dispose();
        }

        [Fact]
        public void LayersWithAnImageAndObjectsRenderToAnImageFile()
        {
            var image = new Bitmap(200, 100);
            using (var g = Graphics.FromImage(image)) g.Clear(Color.Navy);
            // The sampled points below assume view and real coordinates coincide at the start.
            // (100,90) lies inside the 200 x 100 image, and (250,280) lies clear of the image and
            // of every object.
            _canvas.SetBackgroundImage(image, false, FitViewPort.No);
            var layer = _canvas.Layers.ActiveLayer;
            // The circle's outline crosses x = 50 + 30 = 80 on y = 50, which is sampled below. The
            // ellipse's crosses x = 100 + 60 = 160 on y = 200.
            layer.Objects.Add(new CircleObject { Center = new PointF(50, 50), Radius = 30 });
            layer.Objects.Add(new RingObject { Center = new PointF(150, 50), OuterRadius = 40, InnerRadius = 20 });
            layer.Objects.Add(new EllipseObject { Center = new PointF(100, 200), Radius1 = 60, Radius2 = 20 });
            layer.Objects.Add(new SectorObject { Location = new PointF(300, 100), InnerRadius = 10, OuterRadius = 50, StartAngle = 0, EndAngle = 90 });
            layer.Objects.Add(new ArcObject { Location = new PointF(300, 250), Radius = 20 });
            var top = new CanvasLayer("top");
            _canvas.Layers.Add(top);
            top.Objects.Add(new PolygonObject(new[] { new PointF(250, 180), new PointF(350, 180), new PointF(300, 230) }));
            top.Objects.Add(new PointObject { Location = new PointF(380, 20) });

            // A unique temp name, deleted in finally even when an assert fails.
            var file = Path.Combine(Path.GetTempPath(), "canvas-" + Guid.NewGuid().ToString("N") + ".bmp");
            try
            {
                _canvas.RenderToBitmapFile(null, file);
                using (var saved = new Bitmap(file))
                {
                    // The file must be exactly the view's size.
                    Assert.Equal(_canvas.ViewPort.ViewPortSize.ToSize(), saved.Size);
                    Assert.True(Near(saved, 100, 90, Color.Navy));     // the image
                    Assert.True(Near(saved, 250, 280, Color.Black));   // the background
                    Assert.True(Near(saved, 80, 50, Color.Lime));      // circle outline
                    Assert.True(Near(saved, 160, 200, Color.Lime));    // ellipse outline
                    Assert.True(Near(saved, 380, 20, Color.Red));      // the point
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClickSelectsTheObjectUnderTheMouse()
        {
            var low = new CircleObject { Center = new PointF(100, 100), Radius = 50 };
            var high = new RingObject { Center = new PointF(150, 100), OuterRadius = 40, InnerRadius = 15 };
            _canvas.Layers.ActiveLayer.Objects.Add(low);
            var top = new CanvasLayer("top");
            _canvas.Layers.Add(top);
            top.Objects.Add(high);
            // Low spans x 50..150 on y = 100. High's band spans x 110..135 and 165..190, around a
            // hole of 135..165.
            _canvas.Invalidate();

            // Where the two overlap, the object of the active layer wins; in the ring's hole only
            // the circle is hit.
            Click(120, 100);
            Assert.True(low.Selected);
            Assert.False(high.Selected);
            Click(180, 100);
            Assert.True(high.Selected);
            Assert.False(low.Selected);
            Click(350, 250);
            Assert.False(high.Selected || low.Selected);

            // At scale 2 an arc's outline (hit by its stroke) lies twice its radius from its
            // centre on the screen.
            var arc = new ArcObject { Location = new PointF(170, 20), Radius = 20 };
            _canvas.Layers.ActiveLayer.Objects.Add(arc);
            _canvas.SetScale(2, PointF.Empty);
            _canvas.InRangeMethod = Method.Stroke;
            _canvas.Invalidate();
            // At scale 2 about the origin, (380,40) on the screen is real (190,20), exactly 20
            // from the arc's centre.
            Click(380, 40);
            Assert.True(arc.Selected);
        }

        [Fact]
        public void MoveZoomAndRegionSelectionToolsWork()
        {
            var a = new CircleObject { Center = new PointF(60, 60), Radius = 20 };
            var b = new EllipseObject { Center = new PointF(140, 60), Radius1 = 20, Radius2 = 10 };
            var c = new CircleObject { Center = new PointF(300, 200), Radius = 20 };
            foreach (var o in new RoiObject[] { a, b, c }) _canvas.Layers.ActiveLayer.Objects.Add(o);
            _canvas.Invalidate();

            var region = new RegionSelectionTool();
            _canvas.AddTool(region);
            _canvas.SelectTool(region.Name);
            // The box (20,20)-(200,120) holds a (x 40..80, y 40..80) and b (x 120..160, y 50..70),
            // but not c at (300,200).
            _surface.Drag(MouseButtons.Left, new Point(20, 20), new Point(200, 120));
            Assert.True(a.Selected && b.Selected);
            Assert.False(c.Selected);

            _canvas.AddTool(new MoveTool());
            _canvas.SelectTool(nameof(MoveTool));
            _canvas.Invalidate();
            // The press is on a's centre, and the offset (30,40) moves both selected objects: a
            // goes to (90,100) and b to (170,100), while the unselected c stays put.
            _surface.Drag(MouseButtons.Left, new Point(60, 60), new Point(90, 100));
            Assert.Equal(new PointF(90, 100), a.Center);
            Assert.Equal(new PointF(170, 100), b.Center);
            Assert.Equal(new PointF(300, 200), c.Center);
            _canvas.SetScale(2, PointF.Empty);
            // At scale 2, (180,200) on the screen is a's new centre (90,100). The screen move of
            // (20,40) is (10,20) in real units, so a ends at (100,120).
            _surface.Drag(MouseButtons.Left, new Point(180, 200), new Point(200, 240));
            Assert.Equal(new PointF(100, 120), a.Center);
            // Scale 1 again, so the zoom box below is given in real units.
            _canvas.SetScale(1, PointF.Empty);

            _canvas.AddTool(new ZoomTool());
            _canvas.SelectTool(nameof(ZoomTool));
            // A 40 x 30 box centred on (300,195). The tool fits it to the view by the smaller
            // ratio and centres the view on it.
            _surface.Drag(MouseButtons.Left, new Point(280, 180), new Point(320, 210));
            var size = _canvas.ViewPort.ViewPortSize;
            Assert.Equal(Math.Min(size.Width / 40, size.Height / 30), _canvas.Scale, 3);
            var centre = _canvas.ViewPort.ToRealPoint(_canvas.ViewPort.GetCtrlCenter());
            Assert.Equal(300f, centre.X, 1);
            Assert.Equal(195f, centre.Y, 1);
        }

        [Fact]
        public void CircleCreatorsMakeCircles()
        {
            var created = new List<CircleObject>();
            void Use(ToolBase tool)
            {
                ((ObjectCreator)tool).ObjectCreated += (_, e) => created.Add((CircleObject)e.Data);
                _canvas.AddTool(tool);
                _canvas.SelectTool(tool.Name);
            }

            Use(new CircleObjectCreator());
            // The centre is where the press was, and the radius is the distance to the release: a
            // 30-40-50 triangle gives 50.
            _surface.Drag(MouseButtons.Left, new Point(100, 100), new Point(130, 140));
            Use(new CircleObjectCreator2());
            // The box is 40 x 50. The expected circle has the shorter side, 40, as its diameter
            // and centre (220,120). The next drag, from the opposite corner, must give the same
            // circle.
            _surface.Drag(MouseButtons.Left, new Point(200, 100), new Point(240, 150));
            _surface.Drag(MouseButtons.Left, new Point(240, 100), new Point(200, 150));
            Use(new CircleObjectCreator3());
            // The three clicks are points on the circle. (50,200), (90,240) and (130,200) are each
            // 40 from (90,200).
            foreach (var p in new[] { new Point(50, 200), new Point(90, 240), new Point(130, 200) })
            {
                _surface.Mouse("move", MouseButtons.None, p.X, p.Y);
                _surface.Mouse("down", MouseButtons.Left, p.X, p.Y);
                _surface.Mouse("up", MouseButtons.Left, p.X, p.Y);
            }

            Assert.Equal(4, created.Count);
            Assert.Equal(new PointF(100, 100), created[0].Center);
            Assert.Equal(50f, created[0].Radius, 3);
            Assert.Equal(new PointF(220, 120), created[1].Center);
            Assert.Equal(20f, created[1].Radius, 3);
            Assert.Equal(new PointF(220, 120), created[2].Center);
            Assert.Equal(20f, created[2].Radius, 3);
            Assert.Equal(90f, created[3].Center.X, 2);
            Assert.Equal(200f, created[3].Center.Y, 2);
            Assert.Equal(40f, created[3].Radius, 2);
        }

        /// <summary>
        /// Whether a pixel within one of (x, y) has the colour (outlines are anti-aliased).
        /// </summary>
        internal static bool Near(Bitmap bitmap, int x, int y, Color color)
        {
            // Checks the 3 x 3 block around (x, y), so points must lie at least one pixel inside
            // the bitmap, since GetPixel throws outside it.
            for (var dy = -1; dy <= 1; dy++)
            for (var dx = -1; dx <= 1; dx++)
            {
                var c = bitmap.GetPixel(x + dx, y + dy);
                // The summed channel difference must be under 40. For example, (0,250,0) matches
                // Lime with a difference of 5.
                if (Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B) < 40) return true;
            }

            return false;
        }

        private void Click(int x, int y)
        {
            // Hovers first, then presses and releases on the same spot with no motion in between,
            // so tools see a click rather than a drag.
            _surface.Mouse("move", MouseButtons.None, x, y);
            _surface.Mouse("down", MouseButtons.Left, x, y);
            _surface.Mouse("up", MouseButtons.Left, x, y);
        }
    }
}
