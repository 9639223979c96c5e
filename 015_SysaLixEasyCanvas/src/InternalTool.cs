/*
 * Base for an interactive handle drawn for a parent ROI object. Each Paint saves the target
 * transform and lets UpdateMatrix capture it, optionally rotated by RotateFunc. While visible, it
 * rebuilds the geometry through CreateGeometry and draws it, then restores the saved transform so
 * later drawing is unaffected. IsInRange hit-tests a point against the last built geometry using
 * the stored Transform, and subclasses supply the geometry and the mouse handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.Style;
using SharpDX;
using SharpDX.Direct2D1;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace SysaLix.EasyCanvas
{
  public abstract class InternalTool : IDisposable
  {
    private bool _captured;

    #region ====Properties====

    /// <summary>
    /// 旋转函数
    /// </summary>
    public Func<InternalTool, float> RotateFunc
    {
      get;
      set;
    }

    /// <summary>
    /// 位置函数
    /// </summary>
    public Func<InternalTool, PointF> PointFunc
    {
      get;
      set;
    }

    /// <summary>
    /// 转换矩阵
    /// </summary>
    public Matrix3x2 Transform
    {
      get;
      protected set;
    }

    /// <summary>
    /// 转换矩阵（反向）
    /// </summary>
    public Matrix3x2 TransformInvert
    {
      get;
      protected set;
    }

    /// <summary>
    /// 捕获状态
    /// </summary>
    public bool Captured
    {
      // The equality check means CapturedChanged fires only on a real change.
      get => _captured;
      set
      {
        if (_captured == value) return;

        _captured = value;
        OnCapturedChanged();
      }
    }

    /// <summary>
    /// 当前的图形对象
    /// </summary>
    public Geometry Geometry
    {
      get;
      protected set;
    }

    public IRoiObject Parent { get; }

    /// <summary>
    /// 鼠标指针
    /// </summary>
    public Cursor Cursor { get; set; } = Cursors.Hand;

    /// <summary>
    /// 可见性
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// 使能状态
    /// </summary>
    public bool Enabled { get; set; } = true;

    public float FlatteningTolerance { get; set; } = 1f;

    public GeometryStyle Style { get; set; } = new GeometryStyle
    {
      Fill = { FillType = FillType.Color, Color = Color.Orange },
      Stroke = { Color = Color.Orange }
    };
    #endregion


    #region ====Init Methods====

    protected InternalTool(IRoiObject parentObj)
    {
      Parent = parentObj;
    }
    #endregion

    public abstract void MouseDown(CanvasMouseEventArgs mouseEventArgs);

    public abstract void MouseUp(CanvasMouseEventArgs mouseEventArgs);

    public abstract void MouseMove(CanvasMouseEventArgs mouseEventArgs);

    public virtual void Paint(PaintContext e)
    {
      var originTransform = e.RenderTarget.Transform;
      UpdateMatrix(e.RenderTarget);

      if (Visible)
      {
        // A new geometry is built on each visible paint and the old one is disposed once replaced.
        var oldGeometry = Geometry;
        // The new geometry replaces the old one before disposal, so IsInRange never sees a
        // disposed Geometry from this path.
        Geometry = CreateGeometry(e.Factory);
        if (oldGeometry != null && !ReferenceEquals(oldGeometry, Geometry)) oldGeometry.Dispose();
        if (Geometry != null)
        {
          PaintGeometry(e);
        }
      }

      // Restores the transform that UpdateMatrix may have rotated.
      e.RenderTarget.Transform = originTransform;
    }

    protected abstract Geometry CreateGeometry(Factory factory);

    protected virtual void PaintGeometry(PaintContext e)
    {
      if (Geometry != null)
      {
        e.RenderTarget.DrawGeometry(Geometry, Style);
      }
    }

    protected virtual void UpdateMatrix(RenderTarget renderTarget)
    {
      // By default the tool adopts the current target transform and the parent's inverse
      // transform.
      Transform = renderTarget.Transform;

      TransformInvert = Parent.TransformInvert;

      if (RotateFunc != null)
      {
        // The origin mapped through the current transform, so the rotation pivots about the tool's
        // drawn origin.
        var point = Matrix3x2.TransformPoint(Transform, default(Vector2));
        Transform *= Matrix3x2.Rotation(RotateFunc(this).ToRadian(), point);
        // Pushed to the target so CreateGeometry and PaintGeometry work in the rotated frame.
        renderTarget.Transform = Transform;

        // With a rotation, the parent's inverse is replaced by a rotation by the negative angle
        // about the same pivot.
        TransformInvert = Matrix3x2.Rotation(-RotateFunc(this).ToRadian(), point);
      }
    }

    /// <summary>
    /// Returns false when no geometry exists, when it is disposed or has no factory, or when the
    /// hit test throws.
    /// </summary>
    public virtual bool IsInRange(Point point)
    {
      if (Geometry != null)
      {
        if (Geometry.IsDisposed || Geometry.Factory == null)
        {
          return false;
        }
      }

      try
      {
        if (Geometry == null)
        {
          return false;
        }

        // The geometry is mapped through Transform before the test, so the point must be in the
        // same target coordinates the tool was drawn in; FlatteningTolerance (default 1) sets the
        // curve precision.
        return Geometry.FillContainsPoint(
          point.ToD2DPointF(),
          Transform,
          FlatteningTolerance
        );
      }
      catch
      {
        return false;
      }
    }

    public event EventHandler CapturedChanged;

    protected virtual void OnCapturedChanged()
    {
      CapturedChanged?.Invoke(this, EventArgs.Empty);
    }

    #region ====IDisposable====
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      Geometry?.Dispose();
    }
    #endregion
  }
}
