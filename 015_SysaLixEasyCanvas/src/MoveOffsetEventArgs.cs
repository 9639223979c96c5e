/*
 * Carries a screen pixel offset and the view port of the mouse event that produced it.
 */
using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  public class MoveOffsetEventArgs : EventArgs
  {
    public MoveOffsetEventArgs(IViewPort viewPort, Point offset)
    {
      ViewPort = viewPort;
      ScreenOffset = offset;
    }

    public IViewPort ViewPort { get; }

    public Point ScreenOffset { get; }
  }
}
