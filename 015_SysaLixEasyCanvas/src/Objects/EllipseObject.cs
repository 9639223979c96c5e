/*
 * An ellipse shape with horizontal radius Radius1, vertical radius Radius2 and centre Location,
 * exposed as Center. The constructor adds four edge point handles and an AutoSpinHandle, each
 * placed from the radii scaled to view pixels. For each PointHandle, Start saves both radii,
 * OffsetChanged sets one radius from its saved value plus or minus the offset in canvas units, and
 * Stop turns negative radii positive. The geometry is an unrotated ellipse at the local origin in
 * view pixels, and Angle is only stored.
 */
using SysaLix.EasyCanvas.Elements;
using System.Drawing;
using System.Windows.Forms;
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Objects
{
    /// <summary>
    /// 椭圆
    /// </summary>
    public class EllipseObject : RoiObject, IRotatable, IMoveable, IChangeSize
    {
        /// <summary>
        /// 新椭圆
        /// </summary>
        public EllipseObject()
        {
            InternalTools.Add(new PointHandle(this, "N", tag => new PointF(0, -GetDrawHeight(ViewPort.Scale) / 2), Cursors.SizeNS));
            InternalTools.Add(new PointHandle(this, "W", tag => new PointF(-GetDrawWidth(ViewPort.Scale) / 2, 0), Cursors.SizeWE));
            InternalTools.Add(new PointHandle(this, "E", tag => new PointF(GetDrawWidth(ViewPort.Scale) / 2, 0), Cursors.SizeWE));
            InternalTools.Add(new PointHandle(this, "S", tag => new PointF(0, GetDrawHeight(ViewPort.Scale) / 2), Cursors.SizeNS));

            // The spin handle is placed at the same point as the N handle, the top of the vertical
            // radius.
            InternalTools.Add(new AutoSpinHandle(this, tag => new PointF(0, -GetDrawHeight(ViewPort.Scale) / 2), Cursors.No));
            foreach (var item in InternalTools)
                if (item is PointHandle p)
                {
                    p.OffsetChanged += (sender, args) =>
                    {
                        var handle = (PointHandle)sender;
                        // Converts the view-pixel offset into canvas units. At scale 4, a 20-pixel
                        // drag becomes 5.
                        var offsetX = handle.Offset.X / ViewPort.Scale;
                        var offsetY = handle.Offset.Y / ViewPort.Scale;
                        // N and S change only Radius2, and W and E change only Radius1. N and W
                        // subtract because they lie on the negative side of the centre.
                        switch (handle.Command)
                        {
                            case "N":
                                Radius2 = _lastRadius2 - offsetY;
                                return;
                            case "W":
                                Radius1 = _lastRadius1 - offsetX;
                                return;
                            case "E":
                                Radius1 = _lastRadius1 + offsetX;
                                return;
                            case "S":
                                Radius2 = _lastRadius2 + offsetY;
                                return;
                        }
                    };
                    // Both radii are saved whichever handle starts, so each drag works from the
                    // values at its own start.
                    p.Start += (sender, args) =>
                    {
                        _lastRadius1 = Radius1;
                        _lastRadius2 = Radius2;
                    };
                    // A drag past the centre leaves a negative radius. For example, Radius1 -8
                    // becomes 8 here.
                    p.Stop += (sender, args) =>
                    {
                        if (Radius1 < 0) Radius1 = -Radius1;
                        if (Radius2 < 0) Radius2 = -Radius2;
                    };
                };
        }
        /// <summary>
        /// X半径
        /// </summary>
        public float Radius1 { get; set; }
        /// <summary>
        /// Y半径
        /// </summary>
        public float Radius2 { get; set; }
        /// <summary>
        /// 角度，顺时针为正
        /// </summary>
        public float Angle { get; set; }


        /// <summary>
        /// The radii at the start of the current handle drag. Each offset is applied to these
        /// values, not added on top of the previous one.
        /// </summary>
        private float _lastRadius1;
        private float _lastRadius2;

        /// <summary>
        /// The full width and height in view pixels. For example, Radius1 15 at scale 2 gives 60.
        /// </summary>
        private float GetDrawWidth(float scale) => Radius1 * scale * 2;
        private float GetDrawHeight(float scale) => Radius2 * scale * 2;

        /// <summary>
        /// 圆心
        /// </summary>
        public PointF Center { get => Location; set => Location = value; }
        /// <summary>
        /// 获取参照点
        /// </summary>
        /// <param name="viewPort"></param>
        /// <returns></returns>
        public PointF GetRefPoint(IViewPort viewPort)
        {
            // The centre converted into view coordinates by the viewport.
            return viewPort.ToViewPoint(Location);
        }

        /// <inheritdoc/>
        protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
        {
            // Built at the local origin with no rotation, so Location and Angle are applied
            // outside this geometry.
            var ellipse = new D2d.Ellipse(new SharpDX.Mathematics.Interop.RawVector2(), Radius1 * viewPort.Scale, Radius2 * viewPort.Scale);
            return factory.CreateEllipseGeometry(ellipse);
        }
        /// <summary>
        /// 移动图形
        /// </summary>
        /// <param name="x">水平像素偏移</param>
        /// <param name="y">垂直像素偏移</param>
        public void MoveOffset(float x, float y)
        {
            Location = Location.OffsetPoint(x, y);
        }
        /// <summary>
        /// 正值加,负值减
        /// </summary>
        /// <param name="addX"></param>
        /// <param name="addY"></param>
        public void ChangeSize(float addX, float addY)
        {
            // Each axis changes on its own, with no clamp, so a large negative value can make a
            // radius negative.
            Radius1 += addX;
            Radius2 += addY;
        }


    }
}
