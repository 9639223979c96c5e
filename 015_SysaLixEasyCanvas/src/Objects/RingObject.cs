/*
 * Draws a ring as a circle with a hole. The outer radius is the inherited circle radius and the
 * inner radius is stored here. The geometry groups the two circles so that the area they share is
 * left unfilled. Four drag handles sit on the inner circle; each drag measures from the radius
 * captured when it started, and when a drag ends the radii are swapped if the inner one has grown
 * past the outer one.
 */
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.Elements;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace SysaLix.EasyCanvas.Objects
{
    /// <summary>
    /// 圆环
    /// </summary>
    public class RingObject : CircleObject
    {
        /// <summary>
        /// Inner radius at the start of a handle drag; every offset during that drag is added to
        /// this value rather than to the running radius.
        /// </summary>
        private float _lastInnerRadius;

        /// <summary>
        /// 内环半径，小于等于0的值被忽略
        /// </summary>
        public virtual float InnerRadius
        {
            get => _innerRadius;
            set
            {
                // Zero or negative values are dropped, so dragging past the centre leaves the last
                // positive radius in place.
                if (value <= 0) return;
                _innerRadius = value;
            }
        }

        /// <summary>
        /// 外环半径
        /// </summary>
        public virtual float OuterRadius
        {
            get => Radius;
            set => Radius = value;
        }

        /// <summary>
        /// 内环半径
        /// </summary>
        private float _innerRadius = 50f;

        public RingObject()
        {
            // The four handles sit on the inner circle at north, west, east and south, at the
            // inner radius times the view scale.
            var IS_N = new PointHandle(this, "IS_N", tag => new PointF(0, -GetDrawWidth2(ViewPort.Scale)), Cursors.SizeNS);
            var IS_W = new PointHandle(this, "IS_W", tag => new PointF(-GetDrawWidth2(ViewPort.Scale), 0), Cursors.SizeWE);
            var IS_E = new PointHandle(this, "IS_E", tag => new PointF(GetDrawWidth2(ViewPort.Scale), 0), Cursors.SizeWE);
            var IS_S = new PointHandle(this, "IS_S", tag => new PointF(0, GetDrawWidth2(ViewPort.Scale)), Cursors.SizeNS);

            foreach (var handle in new[] { IS_N, IS_W, IS_E, IS_S })
            {
                handle.OffsetChanged += (sender, args) =>
                {
                    var tag = (PointHandle) sender;
                    // Offsets arrive in view units and are divided by the scale to get model
                    // units. For example, with scale 2, a start radius of 50 and an east drag of
                    // 20, the radius becomes 50 + 10 = 60. North and west subtract because their
                    // offsets are negative when the circle widens: an upward drag of 20 also gives
                    // 50 - (-10) = 60.
                    var offsetX = tag.Offset.X / ViewPort.Scale;
                    var offsetY = tag.Offset.Y / ViewPort.Scale;

                    switch (tag.Command)
                    {
                        case "IS_N":
                            InnerRadius = _lastInnerRadius - offsetY;
                            break;
                        case "IS_W":
                            InnerRadius = _lastInnerRadius - offsetX;
                            break;
                        case "IS_E":
                            InnerRadius = _lastInnerRadius + offsetX;
                            break;
                        case "IS_S":
                            InnerRadius = _lastInnerRadius + offsetY;
                            break;
                    }
                };
                handle.Start += (sender, args) => _lastInnerRadius = InnerRadius;
                handle.Stop += (sender, args) =>
                {
                    // 如果内环半径大于外圆半径，则互换内环和外环半径
                    if (InnerRadius > Radius)
                    {
                        var tmp = Radius;
                        Radius = InnerRadius;
                        InnerRadius = tmp;
                    }
                };
                InternalTools.Add(handle);
            }
        }

        private float GetDrawWidth2(float scale)
        {
            return InnerRadius * scale;
        }

        /// <summary>
        ///     创建几何图形
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="viewPort"></param>
        /// <returns></returns>
        protected override Geometry CreateGeometry(Factory factory, IViewPort viewPort)
        {
            using (var outer = base.CreateGeometry(factory, viewPort))
            using (var inner = factory.CreateEllipseGeometry(new Ellipse(new RawVector2(), InnerRadius * viewPort.Scale, InnerRadius * viewPort.Scale))
            )
            {
                // Alternate fill leaves the area covered by both circles unfilled, which cuts the
                // hole. The two source geometries are disposed once the group is built.
                return factory.CreateGeometryGroup(FillMode.Alternate, outer, inner);
            }
        }

        /// <summary>
        ///     改变大小
        /// </summary>
        /// <param name="addX"></param>
        /// <param name="addY"></param>
        public override void ChangeSize(float addX, float addY)
        {
            base.ChangeSize(addX, addY);

            // 内环半径按与外环半径的比例变化
            var change = addX != 0 ? addX : addY;

            // This uses OuterRadius after the base change, and only addX unless it is zero. For
            // example, with inner 50, outer 100 after the change and a change of 20, the inner
            // radius grows by 50 / 100 * 20 = 10 to 60.
            InnerRadius += InnerRadius / OuterRadius * change;
        }
    }
}
