/*
 * A draggable control point for a RoiObject, shown as a square or a circle at the position
 * PointFunc returns. On MouseDown it caches the inverse transform and records the press point. On
 * each captured move it maps the cursor the same way, sets EndPoint and Offset relative to the
 * press, and raises OffsetChanged, so listeners can reshape the parent by Offset. Start and Stop
 * bracket the drag, and each notification calls the action delegate before the event.
 * EnableTransform decides whether points go through the inverse transform or are used as raw view
 * locations.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX;
using SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Elements
{
    /// <summary>
    /// 交互
    /// </summary>
    public class PointHandle : InternalTool
    {
        #region Properties

        public enum PointShape
        {
            Rectangle,
            Circle
        }

        public PointShape Shape { get; set; }
        public virtual int Size { get; set; } = 10;
        public String Command { get; set; }
        public PointF StartPoint { get; protected set; }
        public PointF EndPoint { get; protected set; }
        public PointF Offset { get; protected set; }
        public bool EnableTransform { get; set; } = true;

        #endregion

        public PointHandle(RoiObject parent)
            : base(parent)
        {
        }

        public PointHandle(RoiObject parent, String command, Func<InternalTool, PointF> func, Cursor cursor)
            : this(parent)
        {
            PointFunc = func;
            Cursor = cursor;
            Command = command;
        }

        public Action<PointHandle> OffsetAction { get; set; }
        public Action<PointHandle> StartAction { get; set; }
        public Action<PointHandle> StopAction { get; set; }
        public int Index { get; set; }
        public Func<PointHandle, float> SizeFunc { get; set; }

        protected override SharpDX.Direct2D1.Geometry CreateGeometry(Factory factory)
        {
            var point = this.PointFunc.Invoke(this);
            // A SizeFunc result takes precedence over the fixed Size, which defaults to 10.
            float size = this.SizeFunc?.Invoke(this) ?? this.Size;
            switch (this.Shape)
            {
                case PointShape.Rectangle:
                    // The square is centered on the point, so size is its full side.
                    return factory.CreateRectangleGeometry(point.X - size / 2, point.Y - size / 2, size, size);
                case PointShape.Circle:
                    // The circle uses size as its radius, so at the same size it is twice as wide
                    // as the square: 10 gives a square 10 wide but a circle 20 wide.
                    return factory.CreateEllipseGeometry(new Ellipse(new Vector2(point.X, point.Y), size, size));
                default:
                    throw new ArgumentOutOfRangeException(this.Shape.ToString());
            }
        }

        private Matrix3x2 _matrix;

        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            // The inverse transform is taken once per drag, so every point of that drag uses the
            // same mapping even if TransformInvert changes while the parent moves.
            this._matrix = this.TransformInvert;
            this.StartPoint = !EnableTransform ? mouseEventArgs.Location : _matrix.TransformPoint(mouseEventArgs.Location.ToD2DPointF()).ToGdiPointF();
            Captured = true;
            OnStart();
        }

        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            // Release updates EndPoint but neither recomputes Offset nor raises OffsetChanged.
            this.EndPoint = !EnableTransform ? mouseEventArgs.Location : _matrix.TransformPoint(mouseEventArgs.Location.ToD2DPointF()).ToGdiPointF();
            Captured = false;
            OnStop();
        }

        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (!Captured) return;
            this.EndPoint = !EnableTransform ? mouseEventArgs.Location : _matrix.TransformPoint(mouseEventArgs.Location.ToD2DPointF()).ToGdiPointF();
            // Offset is always measured from the press point, not from the previous move: a drag
            // from (10, 10) through (12, 10) to (15, 13) gives Offsets (2, 0) and then (5, 3).
            this.Offset = new PointF(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y);
            OnOffsetChanged();
        }

        #region Events

        public event EventHandler Start;
        public event EventHandler Stop;
        public event EventHandler OffsetChanged;

        protected virtual void OnOffsetChanged()
        {
            this.OffsetAction?.Invoke(this);
            OffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnStart()
        {
            this.StartAction?.Invoke(this);
            Start?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnStop()
        {
            this.StopAction?.Invoke(this);
            Stop?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
