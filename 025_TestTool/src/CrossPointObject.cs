/*
 * Draws an ROI object as a green cross-with-circle point with a 1-pixel stroke. CreateGeometry
 * returns null, so all drawing goes through Paint, which draws the point shape directly.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Objects;
using SysaLix.EasyCanvas.Shapes;
using SysaLix.EasyCanvas.Style;
using SharpDX.Direct2D1;
using System.Drawing;

namespace TestTool
{
    internal class CrossPointObject : RoiObject
    {
        private readonly PointShape _pointShape = new PointShape();

        public CrossPointObject()
        {
            _pointShape.Style = new GeometryStyle();
            _pointShape.Style.Stroke.Color = Color.LawnGreen;
            _pointShape.Style.Stroke.StrokeWidth = 1;
            _pointShape.Shape = PointShape.ShapeStyle.CrossWithCircle;
        }


        public override void Paint(PaintContext e)
        {
            // Location is copied on every paint, so a moved object appears at its new position on
            // the next repaint.
            _pointShape.Location = Location;
            _pointShape.Paint(e);
        }

        protected override Geometry CreateGeometry(Factory factory, IViewPort viewPort)
        {
            return null;
        }
    }
}
