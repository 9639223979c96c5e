/*
 * Lets the user drag out a circle whose center is the press point and whose radius is the drag
 * distance, all measured in view coordinates. While the user drags, OnUpdate rebuilds the preview
 * ellipse and PaintGeometry draws it with a cross at its center. CreateRoiObject then turns the
 * ellipse into a CircleObject in real coordinates, or returns null when the radius is below
 * MinViewRadius. Reset zeroes the radius before the next drag.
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

namespace SysaLix.EasyCanvas.CreationTools
{
    /// <summary>
    /// 拖拽创建圆
    /// </summary>
    public class CircleObjectCreator : ClickDrag
    {
        public CircleObjectCreator() : this("CircleObjectCreator1")
        {
        }

        public Color Color { get; set; } = System.Drawing.Color.DodgerBlue;

        /// <summary>
        /// 视图距离， 最小半径
        /// </summary>
        public float MinViewRadius { get; set; } = 5f;

        public CircleObjectCreator(String toolName)
        {
            this.Name = toolName;
        }

        protected override void PaintGeometry(PaintContext e)
        {
            var renderTarget = e.RenderTarget;
            using (var pointBrush = renderTarget.CreateSolidColorBrush(this.Color.ToD2DColor()))
            {
                renderTarget.DrawCross(pointBrush, 1, Ellipse.Point, 6);
                renderTarget.DrawEllipse(pointBrush, 1, Ellipse);
            }
        }

        protected override void OnUpdate(IViewPort viewPort)
        {
            Single distance = (Single)GeometryHelper.GetDistance(StartPoint, EndPoint);
            // Below a distance of 0.1 the previous ellipse stays unchanged, so a click with almost
            // no movement does not rebuild a zero-size circle.
            if (Math.Abs(distance) < 0.1) return;
            Ellipse = new Ellipse(StartPoint.ToD2DPointF(), distance, distance);
        }

        protected override RoiObject CreateRoiObject()
        {
            // The check is made in view units, so a 4-pixel radius is dropped whatever the zoom.
            if (this.Ellipse.RadiusX < this.MinViewRadius) return null;

            // The center goes through ToRealPoint and the radius is divided by Scale: at Scale 2,
            // a 40-pixel view radius becomes 20 real units.
            return new CircleObject()
            {
                Center = this.Canvas.ViewPort.ToRealPoint(new PointF(Ellipse.Point.X, Ellipse.Point.Y)),
                Radius = Ellipse.RadiusX / this.Canvas.ViewPort.Scale
            };
        }

        protected override void Reset()
        {
            base.Reset();
            this.Ellipse.RadiusX = this.Ellipse.RadiusY = 0;
        }

        protected Ellipse Ellipse;

        public override String Name { get; }
    }
}
