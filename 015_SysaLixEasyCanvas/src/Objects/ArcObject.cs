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

            // Draws the whole circle of Radius at the local origin in red, besides the arc outline
            // drawn by the base.
            using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.Red.ToD2DColor()))
            {
                e.RenderTarget.DrawEllipse(new D2d.Ellipse()
                {
                    Point = new SharpDX.Mathematics.Interop.RawVector2(),
                    RadiusX = Radius,
                    RadiusY = Radius
                }, brush);
            }
            base.PaintNormal(e);
        }
        /// <inheritdoc/>
        protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
        {
            // The figure starts at (Radius, 0) and takes the large counter-clockwise arc to
            // (Radius, 0.1), which gives an almost closed circle. An arc with the same start and
            // end point would draw nothing, which is why the end point differs by 0.1.
            return factory.CreatePathGeometry().OpenAction(sink =>
            {
                // Unlike CircleObject, the radius is not multiplied by the view scale here.
                sink.BeginFigure(new SharpDX.Mathematics.Interop.RawVector2(Radius, 0), D2d.FigureBegin.Hollow);
                sink.AddArc(new D2d.ArcSegment()
                {
                    SweepDirection = D2d.SweepDirection.CounterClockwise,
                    Point = new SharpDX.Mathematics.Interop.RawVector2(Radius, 0.1f),
                    Size = new SharpDX.Size2F(Radius, Radius),
                    ArcSize = D2d.ArcSize.Large
                });
                sink.EndFigure(D2d.FigureEnd.Open);
            });
        }
    }
}
