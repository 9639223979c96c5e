using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// A creator driven by TotalStep left clicks. ClickPoints holds the clicks in content
  /// coordinates; PreviewPoint follows the mouse in control coordinates.
  /// </summary>
  public abstract class MultiClick : ObjectCreator
  {
    public abstract int TotalStep { get; }

    public int Step { get; private set; }

    public IList<PointF> ClickPoints { get; } = new List<PointF>();

    public PointF PreviewPoint { get; protected set; }

    protected virtual void OnStepChanged(int step)
    {
    }

    public override bool MouseDown(CanvasMouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left) return false;

      // The preview takes the click first, so the object is up to date when the last click finishes it.
      PreviewPoint = e.Location;
      if (IsCreating)
      {
        OnUpdate(e.ViewPort);
      }

      ClickPoints.Add(e.ViewPort.ToRealPoint(e.Location));
      IsCreating = true;
      Step++;
      OnStepChanged(Step);
      if (Step >= TotalStep)
      {
        OnFinished();
      }

      return true;
    }

    public override bool MouseMove(CanvasMouseEventArgs e)
    {
      if (!IsCreating) return false;

      PreviewPoint = e.Location;
      OnUpdate(e.ViewPort);
      return true;
    }

    public override bool MouseUp(CanvasMouseEventArgs e)
    {
      return IsCreating;
    }

    protected override void Reset()
    {
      base.Reset();
      Step = 0;
      ClickPoints.Clear();
    }
  }
}
