using System.Drawing;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// A creator driven by one left-button drag: StartPoint is where it was pressed, EndPoint where
  /// the mouse is (control coordinates); the release finishes it.
  /// </summary>
  public abstract class ClickDrag : ObjectCreator
  {
    public PointF StartPoint { get; protected set; }

    public PointF EndPoint { get; protected set; }

    public override bool MouseDown(CanvasMouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left) return false;

      IsCreating = true;
      StartPoint = EndPoint = e.Location;
      OnUpdate(e.ViewPort);
      return true;
    }

    public override bool MouseMove(CanvasMouseEventArgs e)
    {
      if (!IsCreating) return false;

      EndPoint = e.Location;
      OnUpdate(e.ViewPort);
      return true;
    }

    public override bool MouseUp(CanvasMouseEventArgs e)
    {
      if (!IsCreating) return false;

      EndPoint = e.Location;
      OnUpdate(e.ViewPort);
      OnFinished();
      return true;
    }
  }
}
