/*
 * A pan handle for a RoiObject that has no geometry, paints nothing, and turns left-button drags
 * into OffsetChanged events. Mouse events are forwarded to a MouseMoveOffsetHandler, and its
 * MouseMoveOffset callback is raised again here with the press location and the screen offset.
 * Nothing is raised while the tool is disabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct2D1;
using Point = System.Drawing.Point;

namespace SysaLix.EasyCanvas.Elements
{
    public class InternalPanTool : InternalTool
    {
        #region Constructors

        public InternalPanTool(RoiObject parent) : base(parent)
        {
            // Every event carries _lastPoint, the location of the press, together with the offset
            // that the handler reports for the current move.
            _mouseMoveOffsetHandler.MouseMoveOffset += (sender, args) =>
                OnOffsetChanged(new PointOffsetEventArgs(string.Empty, _lastPoint, args.ScreenOffset));
        }

        #endregion

        public override void Paint(PaintContext e)
        {
        }

        /// <inheritdoc />
        protected override SharpDX.Direct2D1.Geometry CreateGeometry(Factory factory) => null;

        /// <inheritdoc />
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            // Only the left button starts a pan; other buttons leave the capture and the handler
            // untouched.
            if (mouseEventArgs.Button != MouseButtons.Left) return;

            _lastPoint = mouseEventArgs.Location;
            _mouseMoveOffsetHandler.MouseDown(mouseEventArgs);
            Captured = true;
        }

        /// <inheritdoc />
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            // A release without a captured left press is ignored, so the handler only sees ups
            // that match a down.
            if (!Captured) return;

            _mouseMoveOffsetHandler.MouseUp(mouseEventArgs);
            Captured = false;
        }

        /// <inheritdoc />
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
            => _mouseMoveOffsetHandler.MouseMove(mouseEventArgs);

        #region Fields

        private Point _lastPoint;

        private readonly MouseMoveOffsetHandler _mouseMoveOffsetHandler = new MouseMoveOffsetHandler();

        #endregion

        #region Events

        public event EventHandler<PointOffsetEventArgs> OffsetChanged;

        protected virtual void OnOffsetChanged(PointOffsetEventArgs e)
        {
            // A disabled tool still tracks the drag in its handler but suppresses the event.
            if (!Enabled) return;

            OffsetChanged?.Invoke(this, e);
        }

        #endregion
    }
}
