using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SysaLix.EasyCanvas.Elements;
using SysaLix.EasyCanvas.Style;
using SysaLix.EasyCanvas.ViewPorts;
using SharpDX.Direct2D1;
using Color = System.Drawing.Color;
using Matrix3x2 = SharpDX.Matrix3x2;
using Point = System.Drawing.Point;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// An object on a layer. It stands at Location (content coordinates) and is drawn from a
  /// geometry built around its own origin in view pixels; the canvas places that origin at
  /// Location. While selected it shows its handles (InternalTools); a left drag on it moves it.
  /// </summary>
  public abstract class RoiObject : IDisposable, IBounds, IRoiObject
  {
    private static Factory _boundsFactory;

    private readonly InternalPanTool _panTool;
    private Factory _factory;
    private bool _selected;

    protected RoiObject()
    {
      _panTool = new InternalPanTool(this);
      _panTool.OffsetChanged += (sender, args) =>
      {
        var scale = ViewPort?.Scale ?? 1f;
        OffsetMove(args, new PointF(args.Offset.X / scale, args.Offset.Y / scale));
      };
    }

    #region ====Properties====

    public PointF Location { get; set; }

    /// <summary>
    /// The view port of the last paint or mouse event.
    /// </summary>
    public IViewPort ViewPort { get; private set; }

    public IList<InternalTool> InternalTools { get; } = new List<InternalTool>();

    public GeometryStyle Style { get; set; } = new GeometryStyle { Stroke = { Color = Color.Lime } };

    public GeometryStyle StyleHover { get; set; } = new GeometryStyle { Stroke = { Color = Color.Orange } };

    public GeometryStyle StyleSelected { get; set; } = new GeometryStyle { Stroke = { Color = Color.DodgerBlue } };

    /// <summary>
    /// Whether the handles show while the object is selected.
    /// </summary>
    public bool ShowHandle { get; set; } = true;

    /// <summary>
    /// A disabled object is drawn but cannot be hovered, selected by a click or dragged.
    /// </summary>
    public bool Disable { get; set; }

    /// <summary>
    /// The layer holding the object.
    /// </summary>
    public CanvasLayer Layer { get; internal set; }

    public bool LayerReadOnly => Layer != null && Layer.Disable;

    public bool Selected
    {
      get => _selected;
      set
      {
        if (_selected == value) return;
        _selected = value;
        OnSelectionChanged();
      }
    }

    public bool IsMouseHover { get; set; }

    /// <summary>
    /// A handle or the object itself is being dragged.
    /// </summary>
    public bool Captured => _panTool.Captured || InternalTools.Any(d => d.Captured);

    /// <summary>
    /// Maps the object's coordinates to control coordinates, as of the last paint.
    /// </summary>
    public Matrix3x2 Transform { get; private set; } = Matrix3x2.Identity;

    public Matrix3x2 TransformInvert { get; private set; } = Matrix3x2.Identity;

    /// <summary>
    /// The geometry of the last paint, used for hit tests.
    /// </summary>
    public Geometry Geometry { get; private set; }

    public float FlatteningTolerance { get; set; } = 1f;

    protected GeometryStyle CurrentStyle => Selected ? StyleSelected : IsMouseHover ? StyleHover : Style;

    private bool HandlesActive => Selected && ShowHandle && !Disable && !LayerReadOnly;

    #endregion

    public event EventHandler SelectionChanged;

    protected virtual void OnSelectionChanged()
    {
      SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected abstract Geometry CreateGeometry(Factory factory, IViewPort viewPort);

    #region ====Paint====

    public virtual void Paint(PaintContext e)
    {
      ViewPort = e.ViewPort;
      _factory = e.Factory;

      var origin = e.RenderTarget.Transform;
      var viewPoint = e.ViewPort.ToViewPoint(Location);
      Transform = Matrix3x2.Translation(viewPoint.X, viewPoint.Y) * origin;
      TransformInvert = Matrix3x2.Invert(Transform);
      e.RenderTarget.Transform = Transform;
      try
      {
        Geometry?.Dispose();
        Geometry = CreateGeometry(e.Factory, e.ViewPort);
        PaintNormal(e);

        if (HandlesActive)
        {
          foreach (var tool in InternalTools)
          {
            tool.Paint(e);
          }
        }
      }
      finally
      {
        e.RenderTarget.Transform = origin;
      }
    }

    /// <summary>
    /// Draws the geometry in the style of the object's state.
    /// </summary>
    public virtual void PaintNormal(PaintContext e)
    {
      e.RenderTarget.DrawGeometry(Geometry, CurrentStyle);
    }

    #endregion

    #region ====Hit test====

    public bool IsInRange(Point point, Method method)
    {
      if (HandlesActive && HitHandle(point) != null)
      {
        return true;
      }

      var geometry = Geometry;
      if (geometry == null || geometry.IsDisposed)
      {
        return false;
      }

      return method == Method.Stroke
        ? geometry.StrokeContainsPoint(point.ToD2DPointF(), Math.Max(CurrentStyle.Stroke.StrokeWidth, 3f), null, Transform, FlatteningTolerance)
        : geometry.FillContainsPoint(point.ToD2DPointF(), Transform, FlatteningTolerance);
    }

    private InternalTool HitHandle(Point point)
    {
      return InternalTools.Where(d => d.Visible && d.Enabled).Reverse().FirstOrDefault(d => d.IsInRange(point));
    }

    /// <summary>
    /// The bounds in content coordinates, from the geometry at scale 1.
    /// </summary>
    public virtual RectangleF GetBounds()
    {
      var factory = _factory ?? (_boundsFactory ?? (_boundsFactory = new Factory()));
      using (var geometry = CreateGeometry(factory, new ScreenViewPort()))
      {
        if (geometry == null) return RectangleF.Empty;

        var b = geometry.GetBounds();
        return RectangleF.FromLTRB(Location.X + b.Left, Location.Y + b.Top, Location.X + b.Right, Location.Y + b.Bottom);
      }
    }

    #endregion

    #region ====Mouse====

    public bool CanHandleMouseDown(CanvasMouseEventArgs e)
    {
      return !Disable && !LayerReadOnly && IsInRange(e.Location, Method.Fill);
    }

    /// <summary>
    /// A press on a handle goes to that handle; elsewhere on the object it starts moving it.
    /// </summary>
    public virtual void MouseDown(CanvasMouseEventArgs e)
    {
      if (Disable || LayerReadOnly) return;
      ViewPort = e.ViewPort ?? ViewPort;

      var handle = HandlesActive ? HitHandle(e.Location) : null;
      if (handle != null)
      {
        handle.MouseDown(e);
        return;
      }

      _panTool.MouseDown(e);
    }

    public virtual void MouseUp(CanvasMouseEventArgs e)
    {
      foreach (var tool in InternalTools.Where(d => d.Captured).ToArray())
      {
        tool.MouseUp(e);
      }

      _panTool.MouseUp(e);
    }

    public virtual void MouseMove(CanvasMouseEventArgs e)
    {
      ViewPort = e.ViewPort ?? ViewPort;
      foreach (var tool in InternalTools)
      {
        tool.MouseMove(e);
      }

      _panTool.MouseMove(e);
    }

    /// <summary>
    /// Moves the object by a drag step (offset in content units).
    /// </summary>
    protected virtual void OffsetMove(PointOffsetEventArgs args, PointF offset)
    {
      Location = Location.OffsetPoint(offset.X, offset.Y);
    }

    #endregion

    #region ====IDisposable====

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      Geometry?.Dispose();
      Geometry = null;
      foreach (var tool in InternalTools)
      {
        tool.Dispose();
      }

      _panTool.Dispose();
    }

    #endregion
  }
}
