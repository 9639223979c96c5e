using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// A drag step: where the drag started and how far the mouse moved (control pixels).
  /// </summary>
  public class PointOffsetEventArgs : EventArgs
  {
    public PointOffsetEventArgs(string command, Point location, Point offset)
    {
      Command = command;
      Location = location;
      Offset = offset;
    }

    public string Command { get; }

    public Point Location { get; }

    public Point Offset { get; }
  }
}
