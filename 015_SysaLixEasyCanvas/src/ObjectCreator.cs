/*
 * Base for tools that build a new ROI object interactively. While IsCreating is true, Paint draws
 * the preview through PaintGeometry. OnFinished creates the object, raises ObjectCreated only for
 * a non-null result and then resets. The mouse overrides return false and leave input to
 * subclasses, while Escape cancels through Reset and reports the key as handled.
 */
using System;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  public abstract class ObjectCreator : ToolBase, IPaint
  {
    protected bool IsCreating { get; set; }

    public virtual void Paint(PaintContext e)
    {
      if (!IsCreating)
      {
        return;
      }

      PaintGeometry(e);
    }

    protected abstract void PaintGeometry(PaintContext e);

    protected virtual void OnFinished()
    {
      OnObjectCreated(CreateRoiObject());
      // Reset runs after the event, so handlers still see the creator's final state.
      Reset();
    }

    protected abstract void OnUpdate(IViewPort viewPort);

    protected abstract RoiObject CreateRoiObject();

    protected virtual void Reset()
    {
      IsCreating = false;
    }

    public override bool MouseDown(CanvasMouseEventArgs e)
    {
      return false;
    }

    public override bool MouseUp(CanvasMouseEventArgs e)
    {
      return false;
    }

    public override bool MouseMove(CanvasMouseEventArgs e)
    {
      return false;
    }

    public override bool MouseWheel(CanvasMouseEventArgs e)
    {
      return false;
    }

    public override bool KeyDown(KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        Reset();
        return true;
      }

      return false;
    }


    public override bool KeyUp(KeyEventArgs e)
    {
      return false;
    }


    #region ====Events====

    /// <summary>
    /// 对象创建完成事件
    /// </summary>
    public event EventHandler<ObjectEventArgs> ObjectCreated;

    protected virtual void OnObjectCreated(RoiObject e)
    {
      if (e != null)
      {
        ObjectCreated?.Invoke(this, new ObjectEventArgs(e));
      }
    }
    #endregion
  }
}
