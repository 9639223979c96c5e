/*
 * Two drag tools built on MouseMoveOffsetHandler, which turns mouse presses, moves and releases
 * into screen-offset events. MoveTool moves the selected movable objects of the active layer by
 * each offset converted to real units. When a press hits no selected object, MoveTool calls
 * CancelSelectTool. PanTool shifts the viewport's physical offset by each screen offset while the
 * tool is enabled and the configured button is used. Neither tool handles the wheel or the
 * keyboard.
 */
using System.Linq;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas.Tools
{
    /// <summary>
    /// 移动操作，移动选中的enabled的roiObject
    /// </summary>
    public class MoveTool : ToolBase
    {
        public override string Name => nameof(MoveTool);

        private readonly MouseMoveOffsetHandler _mouseMoveOffsetHandler = new MouseMoveOffsetHandler();

        public MoveTool()
        {
            _mouseMoveOffsetHandler.MouseMoveOffset += MouseMoveOffsetHandlerOnMouseMoveOffset;
        }

        /// <summary>
        /// Only selected objects that implement IMoveable move; selected objects on other layers
        /// are ignored.
        /// </summary>
        private void MouseMoveOffsetHandlerOnMouseMoveOffset(object sender, MoveOffsetEventArgs e)
        {
            foreach (var obj in Canvas.Layers.ActiveLayer.Objects
                         .Where(d => d.Selected)
                         .OfType<IMoveable>())
            {
                // The screen offset is divided by Scale. At Scale 2, a
                // 5-pixel drag moves objects by 2.5 units.
                obj.MoveOffset(e.ScreenOffset.X / Canvas.ViewPort.Scale,e.ScreenOffset.Y / Canvas.ViewPort.Scale);
            }
        }

        public override bool MouseDown(CanvasMouseEventArgs e)
        {
            // The press is kept only if some selected object on the active layer accepts it.
            // Otherwise the tool cancels itself and returns false.
            if (Canvas.Layers.ActiveLayer.Objects
                .Where(d => d.Selected)
                .Any(d => d.CanHandleMouseDown(e)) == false)
            {
                Canvas.CancelSelectTool();
                return false;
            }

            _mouseMoveOffsetHandler.MouseDown(e);
            return true;
        }

        public override bool MouseUp(CanvasMouseEventArgs e)
        {
            // Releases and moves are always forwarded and always return true, even without an
            // accepted press.
            _mouseMoveOffsetHandler.MouseUp(e);
            return true;
        }

        public override bool MouseMove(CanvasMouseEventArgs e)
        {
            _mouseMoveOffsetHandler.MouseMove(e);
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
    }

    public class PanTool : ToolBase
    {
        public bool Enabled { get; set; } = true;
        public MouseButtons MouseButtons { get; set; } = MouseButtons.Right;

        public override string Name { get; } = "PanTool";
        private readonly MouseMoveOffsetHandler _mouseMoveOffsetHandler = new MouseMoveOffsetHandler();

        public PanTool()
        {
            // The offset is in screen pixels, so the delta is added without dividing by Scale,
            // unlike MoveTool. The whole offset is written back through the setter.
            _mouseMoveOffsetHandler.MouseMoveOffset += (sender, point) =>
            {
                var vp = Canvas.ViewPort;
                var newOffset = vp.PhysicalOffset;
                newOffset.X += point.ScreenOffset.X;
                newOffset.Y += point.ScreenOffset.Y;
                vp.PhysicalOffset = newOffset;
            };
        }

        /// <summary>
        /// Presses and releases are handled only when the tool is enabled and the button is among
        /// MouseButtons, which defaults to Right.
        /// </summary>
        public override bool MouseDown(CanvasMouseEventArgs e)
        {
            if (!CanHandle(e))
            {
                return false;
            }

            _mouseMoveOffsetHandler.MouseDown(e);
            return true;
        }

        public override bool MouseUp(CanvasMouseEventArgs e)
        {
            if (!CanHandle(e))
            {
                return false;
            }

            _mouseMoveOffsetHandler.MouseUp(e);

            return true;
        }

        public override bool MouseMove(CanvasMouseEventArgs e)
        {
            // Moves check only Enabled, not the button, and are forwarded whenever the tool is
            // enabled.
            if (!Enabled)
            {
                return false;
            }

            _mouseMoveOffsetHandler.MouseMove(e);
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

        public bool CanHandle(CanvasMouseEventArgs args)
        {
            return Enabled && MouseButtons.HasFlag(args.Button);
        }
    }
}
