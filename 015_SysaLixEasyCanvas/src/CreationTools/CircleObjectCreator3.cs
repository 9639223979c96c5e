/*
 * Builds a circle through three clicked points. MultiClick supplies the step, the ClickPoints in
 * real coordinates and the PreviewPoint in view coordinates. When the step reaches 2, a preview
 * CircleObject is created, and each OnUpdate during that step fits a circle through the two clicks
 * and the cursor. PaintGeometry marks the clicks and the cursor with crosses and paints the
 * preview. CreateRoiObject copies the preview's center and radius into a new object, and Reset
 * disposes the preview.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.D2DExtensions;
using SysaLix.EasyCanvas.Objects;
using SharpDX;
using SharpDX.Direct2D1;
using Color = System.Drawing.Color;

namespace SysaLix.EasyCanvas.CreationTools
{
    /// <summary>
    /// 三点创建圆
    /// </summary>
    public class CircleObjectCreator3 : MultiClick
    {
        public CircleObjectCreator3() : this("CircleObjectCreator3")
        {
        }

        /// <inheritdoc />
        public override int TotalStep { get; } = 3;

        public Color Color { get; set; } = System.Drawing.Color.DodgerBlue;


        protected bool DrawPointCross { get; set; } = true;

        public CircleObjectCreator3(String toolName)
        {
            this.Name = toolName;
        }

        protected override void OnStepChanged(int step)
        {
            // The preview exists only from the second click on, because the circle needs two fixed
            // points plus the cursor.
            if (step == 2)
            {
                Object = new CircleObject();
            }
        }

        protected override void PaintGeometry(PaintContext e)
        {
            // Nothing is drawn before the first click.
            if (this.Step < 1) return;

            var renderTarget = e.RenderTarget;
            using (var pointBrush = renderTarget.CreateSolidColorBrush(this.Color.ToD2DColor()))
            {
                if (DrawPointCross)
                {
                    foreach (var point in this.ClickPoints)
                    {
                        renderTarget.DrawCross(pointBrush, 1, e.ViewPort.ToViewPoint(point).ToD2DPointF(), 6);
                    }
                    renderTarget.DrawCross(pointBrush, 1, this.PreviewPoint.ToD2DPointF(), 6);
                }

                Object?.Paint(e);
            }
        }

        protected override void OnUpdate(IViewPort viewPort)
        {
            if (this.Step == 2)
            {
                // The cursor is converted to real coordinates to match ClickPoints; if GetCircle
                // reports failure, the preview keeps its previous center and radius.
                if (GeometryHelper.GetCircle(this.ClickPoints[0], this.ClickPoints[1], viewPort.ToRealPoint(this.PreviewPoint), out var center, out var radius))
                {
                    Object.Radius = (float)radius;
                    Object.Center = center;
                }
            }
        }

        protected override void Reset()
        {
            base.Reset();
            Object?.Dispose();
            Object = null;
            DrawPointCross = true;
        }

        protected override RoiObject CreateRoiObject()
        {
            // A fresh object is returned so the result does not share the preview, which Reset
            // disposes.
            return new CircleObject()
            {
                Center =Object.Center,
                Radius = Object.Radius
            };
        }

        protected CircleObject Object;

        public override String Name { get; }
    }
}
