/*
 * Creates a circle by dragging out the side of a square, with the circle inscribed in that square.
 * Only the X component of the drag matters, and the square always extends downward from the start
 * point's Y. OnUpdate derives both the gray dashed guide square and the ellipse from StartPoint
 * and EndPoint. PaintGeometry draws both with a center cross, and CreateRoiObject converts the
 * ellipse into a CircleObject in real coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.D2DExtensions;
using SysaLix.EasyCanvas.Objects;
using SharpDX;
using SharpDX.Direct2D1;
using Color = System.Drawing.Color;
using Point = SharpDX.Point;
using RectangleF = System.Drawing.RectangleF;

namespace SysaLix.EasyCanvas.CreationTools
{
    /// <summary>
    /// 拖拽创建圆
    /// </summary>
    public class CircleObjectCreator2 : ClickDrag
    {
        public CircleObjectCreator2() : this("CircleObjectCreator2")
        {
        }

        public Color Color { get; set; } = System.Drawing.Color.DodgerBlue;

        public CircleObjectCreator2(string toolName)
        {
            this.Name = toolName;
        }

        protected override void PaintGeometry(PaintContext e)
        {
            var renderTarget = e.RenderTarget;
            using (var pointBrush = renderTarget.CreateSolidColorBrush(this.Color.ToD2DColor()))
            using (var rectBrush = renderTarget.CreateSolidColorBrush(System.Drawing.Color.Gray.ToD2DColor()))
            {
                // The dashed stroke style is built once, from the factory of the first paint, and
                // then reused; the custom dash pattern is 5 on and 6 off.
                this._stroke = this._stroke ?? e.Factory.CreateStrokeStyle(this._properties, new[] { 5f, 6f });

                renderTarget.DrawCross(pointBrush, 1, Ellipse.Point, 6);
                renderTarget.DrawEllipse(pointBrush, 1, Ellipse);
                renderTarget.DrawRectangle(_rect.ToD2DRectF(), rectBrush, 1F, _stroke);
            }
        }

        private RectangleF _rect;
        private readonly StrokeStyleProperties _properties = new StrokeStyleProperties() { DashStyle = DashStyle.Custom };
        private StrokeStyle _stroke;

        protected override void OnUpdate(IViewPort viewPort)
        {
            var dis = this.EndPoint.X - this.StartPoint.X;
            // A leftward drag places the square to the left of the start point, with a positive side.
            var side = Math.Abs(dis);
            // Example: start (100, 50) and end (60, 90) give dis -40, so the square sits at (60,
            // 50) with side 40.
            this._rect = new RectangleF(Math.Min(this.StartPoint.X, this.EndPoint.X), this.StartPoint.Y, side, side);
            this.Ellipse.Point = GdiDrawingHelper.GetCenterF(this._rect).ToD2DPointF();
            // The circle's center is the square's center and its radius is half the side, so in
            // the example it is centered at (80, 70) with radius 20.
            this.Ellipse.RadiusX = this.Ellipse.RadiusY = side / 2f;
        }

        protected override RoiObject CreateRoiObject()
        {
            // No minimum radius is checked here, so a drag with no horizontal movement yields a
            // circle of radius 0.
            return new CircleObject()
            {
                Center = this.Canvas.ViewPort.ToRealPoint(new PointF(Ellipse.Point.X, Ellipse.Point.Y)),
                Radius = Ellipse.RadiusX / this.Canvas.ViewPort.Scale
            };
        }

        protected override void Reset()
        {
            base.Reset();
            // Only the radii are cleared; the ellipse center and the guide square keep their last
            // values until the next OnUpdate.
            this.Ellipse.RadiusX = this.Ellipse.RadiusY = 0;
        }

        protected Ellipse Ellipse;

        public override String Name { get; }
    }
}
