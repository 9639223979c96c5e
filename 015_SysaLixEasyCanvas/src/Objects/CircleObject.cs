/*
 * A circle shape whose size is Radius in canvas units and whose centre is Location, exposed as
 * Center. The constructor adds four point handles on the top, left, right and bottom edges, each
 * placed from the radius scaled to view pixels. Dragging a handle follows a fixed order: Start
 * saves the radius, each OffsetChanged sets the radius from that saved value plus or minus the
 * handle offset in canvas units, and Stop turns a negative radius positive. The geometry is an
 * ellipse with equal radii at the local origin, in view pixels.
 */
using SysaLix.EasyCanvas.Elements;
using System;
using System.Drawing;
using System.Windows.Forms;
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Objects
{

    /// <summary>
    /// 圆形
    /// </summary>
    public class CircleObject : RoiObject, IMoveable, IChangeSize
    {
        /// <summary>
        /// 创建新圆形
        /// </summary>
        public CircleObject()
        {
            // Each position lambda is evaluated on every call with the current scale, so the
            // handles follow the radius and zoom. For example, Radius 10 at scale 2 puts N at (0,
            // -20).
            InternalTools.Add(new PointHandle(this, "N", tag => new PointF(0, -GetDrawHeight(ViewPort.Scale) / 2), Cursors.SizeNS));
            InternalTools.Add(new PointHandle(this, "W", tag => new PointF(-GetDrawWidth(ViewPort.Scale) / 2, 0), Cursors.SizeWE));
            InternalTools.Add(new PointHandle(this, "E", tag => new PointF(GetDrawWidth(ViewPort.Scale) / 2, 0), Cursors.SizeWE));
            InternalTools.Add(new PointHandle(this, "S", tag => new PointF(0, GetDrawHeight(ViewPort.Scale) / 2), Cursors.SizeNS));
            // Only items that are PointHandle get the three drag handlers.
            foreach (var item in InternalTools)
                if (item is PointHandle p)
                {
                    p.OffsetChanged += (sender, args) =>
                    {
                        var handle = (PointHandle)sender;
                        // The handle offset is in view pixels, and dividing by the scale gives
                        // canvas units. At scale 2, dragging E by 10 pixels gives offsetX 5, so
                        // Radius becomes _lastRadius + 5.
                        var offsetX = handle.Offset.X / ViewPort.Scale;
                        var offsetY = handle.Offset.Y / ViewPort.Scale;
                        // N and W subtract because moving up or left takes them away from the
                        // centre along negative axes. A command not listed leaves the radius
                        // unchanged.
                        switch (handle.Command)
                        {
                            case "N":
                                Radius = _lastRadius - offsetY;
                                return;
                            case "W":
                                Radius = _lastRadius - offsetX;
                                return;
                            case "E":
                                Radius = _lastRadius + offsetX;
                                return;
                            case "S":
                                Radius = _lastRadius + offsetY;
                                return;
                        }
                    };
                    // Dragging past the centre can make the radius negative while the drag runs.
                    // For example, with _lastRadius 10 at scale 1, dragging E by -30 gives -20,
                    // and Stop turns it into 20.
                    p.Stop += (sender, args) =>
                    {
                        if (Radius < 0) Radius = -Radius;
                    };
                    // Start must run before the first OffsetChanged of a drag. Otherwise the
                    // radius is computed from a stale or zero baseline.
                    p.Start += (sender, args) =>
                    {
                        _lastRadius = Radius;
                    };
                }
        }

        /// <summary>
        /// The radius at the start of the current handle drag. Every offset is applied to this
        /// value, not added on top of the previous one.
        /// </summary>
        private float _lastRadius;
        /// <summary>
        /// 显示点控件
        /// </summary>
        private bool _showPointHandle = true;
        /// <summary>
        /// 半径
        /// </summary>
        public virtual float Radius { get; set; }

        /// <summary>
        /// 圆心
        /// </summary>
        public PointF Center { get => Location; set => Location = value; }
        /// <summary>
        /// 显示点控件
        /// </summary>
        protected bool ShowPointHandle
        {
            get => _showPointHandle;
            // The setter calls OnShowPointHandleChanged on every assignment, even when the value
            // is the same.
            set
            {
                _showPointHandle = value;
                OnShowPointHandleChanged();
            }
        }
        /// <summary>
        /// 显示点控件的值发生变化时
        /// </summary>
        protected virtual void OnShowPointHandleChanged()
        {
            // Only PointHandle items are shown or hidden; other internal tools keep their
            // visibility.
            foreach (InternalTool item in InternalTools)
            {
                if (item is PointHandle p)
                    p.Visible = ShowPointHandle;
            }
        }
        /// <summary>
        /// 绘制宽度
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        protected float GetDrawWidth(float scale) => Radius * scale * 2;
        /// <summary>
        /// 绘制高度
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        protected float GetDrawHeight(float scale) => Radius * scale * 2;

        /// <summary>
        /// 添加工具偏移值变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ToolOnOffsetChanged(object sender, EventArgs e)
        {
        }
        /// <inheritdoc/>
        protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
        {
            // The circle is centred on the local origin and sized in view pixels, so Location is
            // applied elsewhere.
            var ellipse = new D2d.Ellipse(new SharpDX.Mathematics.Interop.RawVector2(), Radius * viewPort.Scale, Radius * viewPort.Scale);
            return factory.CreateEllipseGeometry(ellipse);
        }

        /// <summary>
        /// 移动图形
        /// </summary>
        /// <param name="x">水平像素偏移</param>
        /// <param name="y">垂直像素偏移</param>
        public virtual void MoveOffset(float x, float y)
        {
            // Moves only the centre; the radius is unchanged.
            Location = Location.OffsetPoint(x, y);
        }
        /// <summary>
        /// 正值加,负值减
        /// </summary>
        /// <param name="addX"></param>
        /// <param name="addY"></param>
        public virtual void ChangeSize(float addX, float addY)
        {
            // Only one of the two values is used: addX when it is non-zero, otherwise addY. For
            // example, (3, 5) adds 3 and (0, 5) adds 5. Nothing keeps the result positive.
            Radius += addX != 0 ? addX : addY;
        }

    }
}
