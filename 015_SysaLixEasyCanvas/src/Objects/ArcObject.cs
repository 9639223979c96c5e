using System;
using System.Drawing;
using D2d = SharpDX.Direct2D1;
namespace SysaLix.EasyCanvas.Objects
{
    /// <summary>
    /// 弧型
    /// </summary>
    public class ArcObject : RoiObject
    {
        /// <summary>
        /// 半径
        /// </summary>
        public float Radius { get; set; }
        /// <summary>
        /// 起始角度
        /// </summary>
        public float StartAngle { get; set; }
        /// <summary>
        /// 终了角度
        /// </summary>
        public float EndAngle { get; set; }
        /// <inheritdoc/>
        public override void PaintNormal(PaintContext e)
        {

            // Draws the whole circle of Radius, in view pixels, at the local origin in red, besides
            // the arc outline drawn by the base.
            using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.Red.ToD2DColor()))
            {
                e.RenderTarget.DrawEllipse(new D2d.Ellipse()
                {
                    Point = new SharpDX.Mathematics.Interop.RawVector2(),
                    RadiusX = Radius * e.ViewPort.Scale,
                    RadiusY = Radius * e.ViewPort.Scale
                }, brush);
            }
            base.PaintNormal(e);
        }
        /// <inheritdoc/>
        protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
        {
            // The figure starts at the point of StartAngle (degrees) on the circle and takes the
            // clockwise arc to the point of EndAngle.
            var start = StartAngle * (float)Math.PI / 180f;
            var end = EndAngle * (float)Math.PI / 180f;
            var sweep = ((EndAngle - StartAngle) % 360f + 360f) % 360f;
            // Like the other shapes, the arc is built in view pixels.
            var radius = Radius * viewPort.Scale;
            // Equal angles or a whole turn give the full circle, ended 0.01 degrees short, since
            // an arc back to its own start point draws nothing.
            if (sweep == 0)
            {
                sweep = 359.99f;
                end = (StartAngle + sweep) * (float)Math.PI / 180f;
            }
            return factory.CreatePathGeometry().OpenAction(sink =>
            {
                sink.BeginFigure(new SharpDX.Mathematics.Interop.RawVector2(radius * (float)Math.Cos(start), radius * (float)Math.Sin(start)), D2d.FigureBegin.Hollow);
                sink.AddArc(new D2d.ArcSegment()
                {
                    SweepDirection = D2d.SweepDirection.Clockwise,
                    Point = new SharpDX.Mathematics.Interop.RawVector2(radius * (float)Math.Cos(end), radius * (float)Math.Sin(end)),
                    Size = new SharpDX.Size2F(radius, radius),
                    ArcSize = sweep > 180f ? D2d.ArcSize.Large : D2d.ArcSize.Small
                });
                sink.EndFigure(D2d.FigureEnd.Open);
            });
        }
    }
}
