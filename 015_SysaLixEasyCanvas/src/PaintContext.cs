using System;
using System.Drawing;
using SharpDX.Direct2D1;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// Coordinates a painter draws in: Screen is control pixels (the transform during Paint),
  /// Content is content scaled by the view port (view = content + PhysicalOffset), None keeps the
  /// current transform.
  /// </summary>
  public enum TransformType
  {
    None,
    Content,
    Screen
  }

  /// <summary>
  /// What a painter gets for one frame: the render target, its factory and the view port.
  /// </summary>
  public class PaintContext
  {
    public PaintContext(RenderTarget renderTarget, IViewPort viewPort, object lockObj)
    {
      RenderTarget = renderTarget;
      ViewPort = viewPort;
      LockObj = lockObj;
    }

    public RenderTarget RenderTarget { get; }

    public Factory Factory => RenderTarget.Factory;

    public IViewPort ViewPort { get; }

    public object LockObj { get; }

    /// <summary>
    /// Runs the action in the given coordinates and restores the transform afterwards.
    /// </summary>
    public void TransformAction(TransformType transformType, Action<RenderTarget> action)
    {
      switch (transformType)
      {
        case TransformType.Content:
          RenderTarget.TransformAction(ViewPort.OriginTransform, () => action(RenderTarget));
          break;
        case TransformType.Screen:
          RenderTarget.TransformAction(Matrix3x2.Identity, () => action(RenderTarget));
          break;
        default:
          RenderTarget.TransformAction(() => action(RenderTarget));
          break;
      }
    }

    /// <summary>
    /// Runs the action with its origin at location (scaled content coordinates).
    /// </summary>
    public void TransformAction(PointF location, Action<RenderTarget> action)
    {
      RenderTarget.TransformAction(Matrix3x2.Translation(location.X, location.Y) * ViewPort.OriginTransform,
        () => action(RenderTarget));
    }
  }
}
