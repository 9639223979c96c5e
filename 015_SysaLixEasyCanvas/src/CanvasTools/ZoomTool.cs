/*
 * Lets the user drag a rectangle on the canvas and then zooms the view to it. MouseDown starts a
 * drag. Each MouseMove updates the end point and rebuilds a normalized rectangle in control
 * coordinates. Paint outlines that rectangle in gray while dragging. MouseUp converts it to real
 * coordinates, fits the viewport to it and clears all drag state.
 */
using SysaLix.EasyCanvas.ViewPorts;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.Tools;
using SharpDX.Direct2D1;
using RectangleF = System.Drawing.RectangleF;

namespace SysaLix.EasyCanvas.CanvasTools
{
    public class ZoomTool : ToolBase, IPaint
    {
        #region Properties

        protected Point StartPoint;
        protected Point EndPoint;
        /// <summary>
        /// Rectangle in control coordinates whose width and height are never negative; only
        /// OnUpdate rebuilds it.
        /// </summary>
        private RectangleF _rect;

        public override string Name => nameof(ZoomTool);
        protected bool IsCreating { get; set; }
        public float Height { get; protected set; }
        public float Width { get; protected set; }
        #endregion

        public void Paint(PaintContext e)
        {
            if (!IsCreating)
            {
                return;
            }
            var context = e.RenderTarget;
            using var brush = context.CreateSolidColorBrush(Color.Gray.ToD2DColor());
            context.DrawRect(brush, 1f, _rect.ToD2DRectF());
        }

        #region Event Handlers

        /// <summary>
        /// Example: start (100,50) and end (40,80) give Width -60 and Height 30. The first swap
        /// turns left 100, right 40 into FromLTRB(40,50,100,80), a 60 by 30 box. Width and Height
        /// keep their signed values.
        /// </summary>
        private void OnUpdate()
        {
            Width = EndPoint.X - StartPoint.X;
            Height = EndPoint.Y - StartPoint.Y;

            _rect = new RectangleF(StartPoint.X, StartPoint.Y, Width, Height);
            if (_rect.Width < 0)
            {
                _rect = RectangleF.FromLTRB(_rect.Right, _rect.Top, _rect.Left, _rect.Bottom);
            }

            if (_rect.Height < 0)
            {
                _rect = RectangleF.FromLTRB(_rect.Left, _rect.Bottom, _rect.Right, _rect.Top);
            }
        }

        private void OnFinished()
        {
            // _rect is in control coordinates, so it goes through ToRealRect before the viewport
            // is fitted.
            Canvas.ViewPort.FitContentView(Canvas.ViewPort.ToRealRect(_rect));
        }

        #endregion

        #region Mouse And Keyboard Event Handlers

        /// <summary>
        /// Always claims the press, whatever button was used.
        /// </summary>
        public override bool MouseDown(CanvasMouseEventArgs e)
        {
            StartPoint = e.Location;
            EndPoint = e.Location;
            IsCreating = true;
            return true;
        }

        public override bool MouseMove(CanvasMouseEventArgs e)
        {
            if (!IsCreating)
            {
                return false;
            }

            EndPoint = e.Location;
            OnUpdate();
            return true;
        }

        public override bool MouseWheel(CanvasMouseEventArgs e)
        {
            return false;
        }

        public override bool KeyDown(KeyEventArgs e)
        {
            return false;
        }

        public override bool KeyUp(KeyEventArgs e)
        {
            return false;
        }

        public override bool MouseUp(CanvasMouseEventArgs e)
        {
            if (!IsCreating)
            {
                return false;
            }

            // The release point is stored but OnUpdate is not called, so the fitted rectangle is
            // the one from the last MouseMove. A press and release with no move uses the empty
            // rectangle left by the last reset or by construction.
            EndPoint = e.Location;
            IsCreating = false;

            OnFinished();

            // Clears every piece of drag state so the next press starts fresh.
            StartPoint = EndPoint = Point.Empty;
            Width = Height = 0;
            _rect = RectangleF.Empty;
            return true;
        }

        #endregion
    }
}
