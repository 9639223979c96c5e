/*
 * Turns a press-and-drag into incremental screen offsets. MouseDown records the position, and each
 * MouseMove while pressed raises MouseMoveOffset with the delta since the previous event before
 * storing the new position. MouseUp ends the drag.
 */
using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  public class MouseMoveOffsetHandler
  {
    private bool _mouseDown;

    private Point _location;

    #region ====操作方法====

    public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
    {
      _location = mouseEventArgs.Location;
      _mouseDown = true;
    }

    public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
    {
      _location = mouseEventArgs.Location;
      _mouseDown = false;
    }

    public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
    {
      if (_mouseDown == false)
      {
        return;
      }

      // Example: a press at (10,10) and a move to (15,8) give (5,-2); a further move to (20,8)
      // gives (5,0).
      var offsetX = mouseEventArgs.X - _location.X;
      var offsetY = mouseEventArgs.Y - _location.Y;

      OnMouseMoveOffset(mouseEventArgs.ViewPort, new Point(offsetX, offsetY));

      _location = mouseEventArgs.Location;
    }
    #endregion

    #region ====Events====

    public event EventHandler<MoveOffsetEventArgs> MouseMoveOffset;

    protected virtual void OnMouseMoveOffset(IViewPort viewPort, Point offset)
    {
      MouseMoveOffset?.Invoke(this, new MoveOffsetEventArgs(viewPort, offset));
    }
    #endregion
  }
}
