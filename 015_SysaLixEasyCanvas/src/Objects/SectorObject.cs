/*
 * Draws an annular sector: a ring slice running clockwise from StartAngle to EndAngle, with inner
 * and outer radii in model units and Location as its reference point. The constructor adds five
 * handles. One spin handle turns the whole slice, two spin handles move the start and end edges,
 * and two point handles along the middle angle set the inner and outer radius. Each drag stores a
 * baseline when it starts and applies its offset to that baseline. The edge handlers fold the
 * angles by 360 when the span leaves 0 to 360 or an angle leaves -360 to 360. CreateGeometry
 * rebuilds the outline from these values at the current view scale.
 */
using System.Drawing;
using SysaLix.EasyCanvas.Elements;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace SysaLix.EasyCanvas.Objects
{
    public class SectorObject : RoiObject, IMoveable, IChangeSize, IRotatable, IRoiObject
    {
        /// <summary>
        /// 起始角
        /// </summary>
        public float StartAngle { get; set; }

        /// <summary>
        /// 结束角
        /// </summary>
        public float EndAngle { get; set; }

        /// <summary>
        /// 内径
        /// </summary>
        public float InnerRadius
        {
            get; set;
            
        }

        /// <summary>
        /// 外径
        /// </summary>
        public float OuterRadius { get; set; }

        /// <summary>
        /// 所占角度
        /// </summary>
        public float InternalAngle => EndAngle - StartAngle;

        public SectorObject()
        {
             // Whole-slice rotation handle. It is placed at the outer radius and turned to the
             // middle angle plus 90. Its angle changes go to AngleChangedAction, which moves both
             // edges together from the angles saved in StartAction.
             InternalTools.Add(new SpinHandle(this)
             {

                 PointFunc = _ => new PointF(0, -OuterRadius * ViewPort.Scale),
                 RotateFunc = _ =>StartAngle + InternalAngle/2 + 90,
                 GetRefPointFunc = GetRefPoint,
                 GetCurrentAngleFunc = () => StartAngle + InternalAngle / 2,
                 AngleChangedAction = AngleChangedAction,
                 StartAction = StartAction
             });
            
             InternalTools.Add(new SpinHandle(this)
             {
                 Position = 0,
                 PointFunc = _ =>
                 {
                     // The start-edge handle sits halfway between the inner and outer arcs on the
                     // start ray; with inner 50, outer 100 and scale 1 it is 75 units out.
                     var p1 = GeometryHelper.RotateVector(InnerRadius, 0, StartAngle);
                     var p2 = GeometryHelper.RotateVector(OuterRadius, 0, StartAngle);

                     return new PointF((p1.X + p2.X) / 2 * ViewPort.Scale, (p1.Y + p2.Y) / 2 * ViewPort.Scale);
                 },
                 GetRefPointFunc = GetRefPoint,
                 GetCurrentAngleFunc = () => StartAngle,
                 AngleChangedAction = AngleChangedAction1,

             });
            
             InternalTools.Add(new SpinHandle(this)
             {
                 Position = 0,
                 PointFunc = _ =>
                 {
                     // The end-edge handle is placed the same way on the end ray.
                     var p1 = GeometryHelper.RotateVector(OuterRadius, 0, EndAngle);
                     var p2 = GeometryHelper.RotateVector(InnerRadius, 0, EndAngle);

                     return new PointF((p2.X + p1.X) / 2 * ViewPort.Scale, (p2.Y + p1.Y) / 2 * ViewPort.Scale);
                 },
                 GetRefPointFunc = GetRefPoint,
                 GetCurrentAngleFunc = () => EndAngle,
                 AngleChangedAction = AngleChangedAction2,

             });
            
             // Inner-radius handle. StartAction saves the baseline, and StopAction swaps the radii
             // if the inner radius ended above the outer one.
             InternalTools.Add(new PointHandle(this)
             {
                 Command = "R_I",
                 EnableTransform = true,
                 PointFunc = _ => new PointF(InnerRadius * ViewPort.Scale, 0),
                 RotateFunc = _ => (StartAngle + EndAngle) / 2,
                 OffsetAction = (item) =>
                 {
                     // The new radius is the radius saved at drag start plus the horizontal offset
                     // in model units, floored at 0; for example 50 + 30 / 1.5 = 70. The handle is
                     // turned to the middle angle, and only the X part of its offset is used.
                     var newR = _lastInnerRadius + item.Offset.X / ViewPort.Scale;
                     InnerRadius = newR > 0 ? newR : 0;
                 },
                 StartAction = _ => _lastInnerRadius = InnerRadius,
                 StopAction = _ => CheckRadius()
             });
             InternalTools.Add(new PointHandle(this)
             {
                 Command = "R_O",
                 EnableTransform = true,
                 PointFunc=_=>new PointF(OuterRadius*ViewPort.Scale,0),
                 RotateFunc = _ => (StartAngle + EndAngle) / 2,
                 OffsetAction = (item) =>
                 {
                     // Same as the inner handle, but it starts from the outer radius saved at drag
                     // start.
                     var newR = _lastRadius + item.Offset.X / ViewPort.Scale;
                     OuterRadius = newR > 0 ? newR : 0;
                 },
                 StartAction = _ => _lastRadius = OuterRadius,
                 StopAction = _ => CheckRadius()
             });
        }

        /// <summary>
        /// Baselines captured when a drag starts. Offsets are applied to these, so a drag does not
        /// add its own earlier steps again.
        /// </summary>
        private float _lastStartAngle;
        private float _lastEndAngle;
        private float _lastInnerRadius;
        private float _lastRadius;
        void StartAction()
        {
            _lastStartAngle = StartAngle;
            _lastEndAngle = EndAngle;
        }
        void AngleChangedAction(SpinHandle spin, float angle)
        {
            // The handle's angle change since its LastAngle is added to both saved edges, so the
            // span stays the same. For example, start 300, end 350 and an offset of 30 give 330
            // and 380; the second loop then shifts both by -360 to -30 and 20.
            var offset =angle- spin.LastAngle ;
            var newBeginAngle = _lastStartAngle + offset;
            var newEndAngle = _lastEndAngle + offset;

            while (newBeginAngle < -360)
            {
                newBeginAngle += 360;
                newEndAngle += 360;
            }

            while (newEndAngle > 360)
            {
                newBeginAngle -= 360;
                newEndAngle -= 360;
            }

            StartAngle = newBeginAngle;
            EndAngle = newEndAngle;
        }

        protected override Geometry CreateGeometry(Factory factory, IViewPort viewPort)
        {
            // Radii are scaled to view units here; the angles are used as stored.
            var innerRadius = InnerRadius * viewPort.Scale;
            var outerRadius = OuterRadius * viewPort.Scale;

            var beginAngle = StartAngle; // 因为圆周是起始点相连接，弧线起始点必须扩大0.005
            var endAngle = EndAngle;  // 在结束点缩小0.005，才会有弧线

            // Only a span of exactly 360 is nudged; any other span uses the stored angles.
            if (endAngle - beginAngle == 360)
            {
                beginAngle += 0.005f;
                endAngle -= 0.005f;
            }

            var startInner = GeometryHelper.RotateVector(innerRadius, 0, beginAngle);
            var startOuter = GeometryHelper.RotateVector(outerRadius, 0, beginAngle);
            var endOuter = GeometryHelper.RotateVector(outerRadius, 0, endAngle);
            var endInner = GeometryHelper.RotateVector(innerRadius, 0, endAngle);

            // The two end points alone fit both the short and the long arc, so spans above 180
            // degrees ask for the large one.
            var arcSize = endAngle - beginAngle > 180 ? ArcSize.Large : ArcSize.Small;

            return factory.CreatePathGeometry()
                .OpenAction(sink =>
                {
                    sink.SetFillMode(FillMode.Winding);

                    // The outline runs from start-inner to start-outer, clockwise along the outer
                    // arc to end-outer, then in to end-inner and counterclockwise back along the
                    // inner arc. With winding fill, this one closed figure fills the slice.
                    sink.BeginFigure(new RawVector2(startInner.X, startInner.Y), FigureBegin.Filled);
                    sink.AddLine(new RawVector2(startOuter.X, startOuter.Y));
                    sink.AddArc(new ArcSegment
                    {
                        Point = endOuter.ToD2DPointF(),
                        Size = new SharpDX.Size2F(outerRadius, outerRadius),
                        SweepDirection = SharpDX.Direct2D1.SweepDirection.Clockwise,
                        ArcSize = arcSize,
                    });
                    sink.AddLine(endInner.ToD2DPointF());
                    // With a zero inner radius both inner points are the origin, so the arc is
                    // skipped and closing the figure gives a pie slice.
                    if (innerRadius > 0)
                    {
                        sink.AddArc(new ArcSegment
                        {
                            Point = startInner.ToD2DPointF(),
                            Size = new SharpDX.Size2F(innerRadius, innerRadius),
                            SweepDirection = SharpDX.Direct2D1.SweepDirection.CounterClockwise,
                            ArcSize = arcSize,
                        });
                    }

                    sink.EndFigure(FigureEnd.Closed);
                });
        }

        public float Angle { get; set; }

        /// <summary>
        /// Reference point for the spin handles: Location converted to view coordinates.
        /// </summary>
        public PointF GetRefPoint(IViewPort viewPort) => viewPort.ToViewPoint(Location);

        private void CheckRadius()
        {
            // 如果内环半径大于外圆半径，则互换内环和外环半径
            if (InnerRadius > OuterRadius)
            {
                var tmp = OuterRadius;
                OuterRadius = InnerRadius;
                InnerRadius = tmp;
            }
        }

        private void AngleChangedAction1(SpinHandle spin, float startAngle)
        {
            // Start-edge drag. When the span would reach 360 or more, the start is moved up by
            // 360; for example, end 90 and start -280 give a start of 80 and a span of 10. Each
            // adjusted case calls Restart on the handle and returns, and only an angle that passes
            // all checks is stored as given.
            if (EndAngle - startAngle >= 360)
            {
                StartAngle = startAngle + 360;
                spin.Restart();
                return;
            }

            // A start past the end: with end 90 and start 100 the start becomes -260, a span of
            // 350. With end -10 and start 0 the end becomes 350 instead.
            if (EndAngle - startAngle < 0)
            {
                if (EndAngle > 0)
                {
                    StartAngle = startAngle - 360;
                }
                else
                {
                    EndAngle += 360;
                    StartAngle = startAngle;
                }

                spin.Restart();
                return;
            }

            // A start beyond plus or minus 360 shifts both edges by 360 the other way, keeping the
            // span.
            if (startAngle > 360)
            {
                StartAngle = startAngle - 360;
                EndAngle -= 360;
                spin.Restart();
                return;
            }

            if (startAngle < -360)
            {
                StartAngle = startAngle + 360;
                EndAngle += 360;
                spin.Restart();
                return;
            }

            StartAngle = startAngle;
        }

        private void AngleChangedAction2(SpinHandle spin, float endAngle)
        {
            // End-edge drag, the mirror of the start case: with start 0 and end 370 the end
            // becomes 10.
            if (endAngle - StartAngle >= 360)
            {
                EndAngle = endAngle - 360;
                spin.Restart();
                return;
            }

            // An end before the start: with start 30 and end 20 the start becomes -330, a span of
            // 350. With start 10 and end -5 the end becomes 355.
            if (endAngle - StartAngle < 0)
            {
                if (endAngle > 0)
                {
                    StartAngle -= 360;
                    EndAngle = endAngle;
                }
                else
                {
                    EndAngle = endAngle + 360;
                }

                spin.Restart();
                return;
            }

            if (endAngle > 360)
            {
                EndAngle = endAngle - 360;
                StartAngle -= 360;
                spin.Restart();
                return;
            }

            if (endAngle < -360)
            {
                EndAngle = endAngle + 360;
                StartAngle += 360;
                spin.Restart();
                return;
            }

            EndAngle = endAngle;
        }
        /// <summary>
        ///     偏移
        /// </summary>
        /// <param name="x">偏移X</param>
        /// <param name="y">偏移Y</param>
        public void MoveOffset(float x, float y)
        {
            Location = Location.OffsetPoint(x, y);
        }

        /// <summary>
        ///     改变大小
        /// </summary>
        /// <param name="addX">增加的X</param>
        /// <param name="addY">增加的Y</param>
        public void ChangeSize(float addX, float addY)
        {
            // Only addX is used unless it is zero. The outer radius changes first, so the inner
            // growth uses the new outer: inner 50, outer 100 and change 20 give outer 120 and
            // inner 50 + 50 / 120 * 20 ≈ 58.3.
            var change = addX != 0 ? addX : addY;

            OuterRadius += change;
            InnerRadius += InnerRadius / OuterRadius * change;
        }
    }
}
