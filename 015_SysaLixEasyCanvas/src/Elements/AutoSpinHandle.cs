/*
 * A rotation handle for an IRotatable parent, drawn as a small disc on a stem above the anchor
 * point that PointFunc returns. MouseDown records the press point and the parent's current angle.
 * Each captured MouseMove measures the angle between two vectors from the parent's reference
 * point, one to the press point and one to the cursor, and sets the parent's angle to the starting
 * angle plus that difference. MouseUp ends the capture. Callers follow the drag through the Start,
 * AngleChanged and Stop events and the matching action delegates, which run after the handle's own
 * bookkeeping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX;
using SharpDX.Direct2D1;
using Point = System.Drawing.Point;

namespace SysaLix.EasyCanvas.Elements
{
    public class AutoSpinHandle : InternalTool
    {
        #region Properties

        /// <summary>
        /// Stem length in view units; at 0 the disc sits on the anchor and no stem line is drawn.
        /// </summary>
        public int Position { get; set; } = 15;

        #endregion

        public AutoSpinHandle(IRotatable parent)
            : base(parent)
        {
        }

        public AutoSpinHandle(IRotatable parent, Func<InternalTool, PointF> func, Cursor cursor)
            : this(parent)
        {
            PointFunc = func;
            Cursor = cursor;
        }

        public AutoSpinHandle(IRotatable parent, Func<AutoSpinHandle, PointF> func, Func<AutoSpinHandle, float> func2, Cursor cursor)
            : this(parent)
        {
            // The typed delegates are wrapped so the base class can call them with an
            // InternalTool; the cast relies on this handle being passed, as PaintGeometry does for
            // PointFunc.
            PointFunc = func == null ? null : new Func<InternalTool, PointF>(tool => func((AutoSpinHandle)tool));
            RotateFunc = func2 == null ? null : new Func<InternalTool, float>(tool => func2((AutoSpinHandle)tool));
            Cursor = cursor;
        }

        public Action<float, float> AngleChangedAction { get; set; }
        public Action StartAction { get; set; }
        public Action StopAction { get; set; }

        protected override void PaintGeometry(PaintContext e)
        {
            var holderPoint = this.PointFunc.Invoke(this);
            using (var brush = e.RenderTarget.CreateSolidColorBrush(this.Style.Fill.Color.ToD2DColor()))
            {
                if (this.Position != 0)
                {
                    // An offset of -Position moves the end point upward, because view Y grows
                    // downward.
                    e.RenderTarget.DrawLine(brush, 1, holderPoint.ToD2DPointF(),
                        GdiDrawingHelper.OffsetPoint(holderPoint, 0, -this.Position).ToD2DPointF());
                }
                e.RenderTarget.FillGeometry(Geometry, brush);
            }
        }

        protected override SharpDX.Direct2D1.Geometry CreateGeometry(Factory factory)
        {
            var holderPoint = this.PointFunc.Invoke(this);
            // The fill and hit geometry is a disc of radius 6 centered where the stem ends.
            var ellipse = new Ellipse(GdiDrawingHelper.OffsetPoint(holderPoint, 0, -Position).ToD2DPointF(), 6, 6);
            return factory.CreateEllipseGeometry(ellipse);
        }

        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            this._startPoint = mouseEventArgs.Location;
            Captured = true;
            this.OnStart();
        }

        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            this._endPoint = mouseEventArgs.Location;
            Captured = false;
            this.OnStop();
        }

        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (!Captured) return;
            var refPoint = ((IRotatable)this.Parent).GetRefPoint(mouseEventArgs.ViewPort);
            this._endPoint = mouseEventArgs.Location;

            var vx0 = this._startPoint.X - refPoint.X;
            var vy0 = this._startPoint.Y - refPoint.Y;
            var vx1 = this._endPoint.X - refPoint.X;
            var vy1 = this._endPoint.Y - refPoint.Y;
            // Angle2D gives the angle from the press vector to the current vector; the modulo
            // keeps it within one turn and keeps its sign, so 370 becomes 10 and -370 becomes -10.
            var angle = GeometryHelper.Angle2D(vx0, vy0, vx1, vy1);

            OnAngleChanged(angle % 360);
        }

        private Point _startPoint;
        private Point _endPoint;
        /// <summary>
        /// The parent's angle is captured at press time. Each move adds the whole angle since the
        /// press to it, rather than a per-move step, so the result depends only on the press point
        /// and the current cursor.
        /// </summary>
        private float _lastAngle;

        public Point StartPoint => this._startPoint;

        public Point EndPoint => this._endPoint;

        #region Events

        public event EventHandler Start;
        public event EventHandler Stop;
        public event EventHandler<float> AngleChanged;

        protected virtual void OnAngleChanged(float e)
        {
            ((IRotatable)this.Parent).Angle = this._lastAngle + e;

            // The action receives the starting angle and the offset, not the new absolute angle.
            AngleChangedAction?.Invoke(this._lastAngle, e);
            AngleChanged?.Invoke(this, e);
        }

        protected virtual void OnStart()
        {
            this._lastAngle = ((IRotatable)this.Parent).Angle;

            StartAction?.Invoke();
            Start?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnStop()
        {
            StopAction?.Invoke();
            Stop?.Invoke(this, EventArgs.Empty);
        }

        #endregion Events
    }
}
