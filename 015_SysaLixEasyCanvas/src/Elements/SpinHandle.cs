/*
 * A rotation handle that reports absolute angles to its listeners instead of setting them itself.
 * The disc position comes from PointFunc, the pivot from GetRefPointFunc, and the object's current
 * angle from GetCurrentAngleFunc; all three are invoked without null checks. On press, the start
 * and last angles are read from the object. Each captured move computes the cursor's direction
 * from the pivot in degrees, unwraps it next to the last angle, and passes it to
 * AngleChangedAction and AngleChanged. Restart lets a caller rebase the drag on the object's
 * current angle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX;
using SharpDX.Direct2D1;
using Ellipse = SharpDX.Direct2D1.Ellipse;
using Point = System.Drawing.Point;

namespace SysaLix.EasyCanvas.Elements
{
    public class SpinHandle : InternalTool
    {
        #region Properties

        public int Position { get; set; } = 15;

        #endregion

        public SpinHandle(IRoiObject parent)
            : base(parent)
        {
        }

        public Action<SpinHandle, float> AngleChangedAction { get; set; }
        public Action StartAction { get; set; }
        public Action StopAction { get; set; }

        public Func<IViewPort, PointF> GetRefPointFunc { get; set; }
        public Func<float> GetCurrentAngleFunc { get; set; }

        public void Restart()
        {
            // Restart treats the last release location as a new press point, since _endPoint is
            // only written by MouseUp and by captured moves, and it rereads the object's angle.
            this._startPoint = this._endPoint;
            this._startAngle = this._lastAngle = GetCurrentAngleFunc.Invoke();
        }

        protected override void PaintGeometry(PaintContext e)
        {
            var pointF = PointFunc.Invoke(this);
            using (var brush = new SolidColorBrush(e.RenderTarget, this.Style.Fill.Color.ToD2DColor()))
            {
                if (Position != 0)
                {
                    e.RenderTarget.DrawLine(pointF.ToD2DPointF(), GdiDrawingHelper.OffsetPoint(pointF, 0, -Position).ToD2DPointF(), brush, 1F);
                }

                e.RenderTarget.FillGeometry(Geometry, brush);
            }
        }

        protected override Geometry CreateGeometry(Factory factory)
        {
            var pointF = PointFunc.Invoke(this);
            var ellipse = new Ellipse(GdiDrawingHelper.OffsetPoint(pointF, 0, -Position).ToD2DPointF(), 6, 6);
            return new EllipseGeometry(factory, ellipse);
        }

        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            this._startPoint = mouseEventArgs.Location;
            Captured = true;
            OnStart();
        }

        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            this._endPoint = mouseEventArgs.Location;
            Captured = false;
            OnStop();
        }

        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            // The pivot is requested before the capture check, so GetRefPointFunc runs on every
            // move.
            var refPoint = GetRefPointFunc.Invoke(mouseEventArgs.ViewPort);
            if (!Captured) return;
            this._endPoint = mouseEventArgs.Location;

            // Atan2 of the offset from the pivot gives the cursor direction, converted to degrees
            // in the range -180 to 180; since view Y points down, angles grow clockwise on screen.
            var newAngle = (float)(Math.Atan2(this._endPoint.Y - refPoint.Y, this._endPoint.X - refPoint.X) / 3.14159 * 180);
            while (this._lastAngle - newAngle > 180) newAngle += 360;
            while (this._lastAngle - newAngle < -180) newAngle -= 360;
            // The loops above shift the angle by whole turns until it lies within 180 degrees of
            // the last one, so crossing the ±180 boundary continues smoothly: a last angle of 170
            // and a raw angle of -175 give 185.
            this._lastAngle = newAngle;

            OnAngleChanged(this._lastAngle);
        }

        private Point _startPoint;
        private Point _endPoint;
        private float _lastAngle;
        /// <summary>
        /// Holds the value read on press or Restart until the next one, so subscribers can compare
        /// it with LastAngle.
        /// </summary>
        private float _startAngle;

        public Point StartPoint => _startPoint;

        public Point EndPoint => _endPoint;

        public float StartAngle => _startAngle;
        public float LastAngle => _lastAngle;

        #region Events

        public event EventHandler Start;
        public event EventHandler Stop;
        public event EventHandler<float> AngleChanged;

        protected virtual void OnAngleChanged(float newAngle)
        {
            AngleChangedAction?.Invoke(this, newAngle);
            AngleChanged?.Invoke(this, newAngle);
        }

        protected virtual void OnStart()
        {
            this._startAngle = this._lastAngle = GetCurrentAngleFunc.Invoke();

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
