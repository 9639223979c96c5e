/*
 * Abstract Direct2D canvas that holds layers of ROI objects, lists of background and overlay
 * painters, a view port for scale and pan, and a render provider that a subclass supplies. The
 * constructor creates the factory, hooks each added layer's object collection and adds a selected
 * "Default" layer. It then registers the image background as the first background painter.
 * Subclasses implement Paint to open and close drawing on their target and call the protected
 * Paint, which clears to BackColor and draws background, visible layer objects, overlays and
 * PaintPostContent, in that order. The view helpers change the view port, raise ScaleChanged where
 * the scale may change, and call Invalidate, which repaints at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SysaLix.EasyCanvas.Collections;
using SysaLix.EasyCanvas.Overlays;
using SysaLix.EasyCanvas.Render;
using SysaLix.EasyCanvas.ViewPorts;
using SharpDX.Direct2D1;
using Bitmap = System.Drawing.Bitmap;

namespace SysaLix.EasyCanvas
{

  public abstract class CanvasBase : IDisposable
  {
    #region ====Properties====

    /// <summary>
    /// Kept as a field as well as in the Background list, so Image and SetBackgroundImage can reach
    /// it directly.
    /// </summary>
    private readonly ImageBackground _imageBackground;

    /// <summary>
    /// Read only when a canvas creates its factory, so a change affects only canvases constructed
    /// afterwards.
    /// </summary>
    public static DebugLevel DebugLevel
    {
      get;
      set;
    }

    /// <summary>
    /// 互斥锁对象，用于保证绘制过程中线程安全，建议使用 `lock(canvas.LockObj)`。
    /// </summary>
    public readonly object LockObj = new object();

    public IViewPort ViewPort { get; } = new ScreenViewPort();

    /// <summary>
    /// Set by the subclass constructor; until then RenderTarget returns null.
    /// </summary>
    public IRenderProvider Render { get; protected set; }

    /// <summary>
    /// 底层渲染工厂
    /// </summary>
    public SharpDX.Direct2D1.Factory RenderFactory { get; }

    /// <summary>
    /// 最大 Bitmap 尺寸
    /// </summary>
    public int MaximumBitmapSize => Render.MaximumBitmapSize;

    /// <summary>
    /// 背景图片
    /// </summary>
    public ImageBackground ImageBackground => _imageBackground;

    /// <summary>
    /// 是否启用绘制过程中加锁操作
    /// </summary>
    public bool EnableLock
    {
      get;
      set;
    }

    /// <summary>
    /// 背景绘制对象
    /// </summary>
    public IList<IPaint> Background { get; } = new List<IPaint>();

    /// <summary>
    /// 覆盖层绘制对象
    /// </summary>
    public IList<IPaint> Overlays { get; } = new List<IPaint>();

    /// <summary>
    /// 画布名称
    /// </summary>
    public string Name
    {
      get;
      set;
    }

    /// <summary>
    /// 标记数据存储
    /// </summary>
    public object Tag
    {
      get;
      set;
    }

    public Color BackColor { get; set; } = Color.Black;

    public LayerCollection Layers { get; }

    /// <summary>
    /// 缩放系数
    /// </summary>
    public float Scale
    {
      get => ViewPort.Scale;
      // Unlike SetScale, this setter does not skip an equal value and does not repaint, so it
      // raises ScaleChanged even when nothing changed and the caller must repaint.
      set
      {
        // 原始缩放系数
        var oldValue = ViewPort.Scale;

        ViewPort.Scale = value;

        // 缩放比例
        OnScaleChanged(new ScaleChangedEventArgs(oldValue, value));
      }
    }

    /// <summary>
    /// 获取或设置背景图片。
    /// </summary>
    public Bitmap Image
    {
      get => _imageBackground.Image;
      set => _imageBackground.Image = value;
    }

    public RenderTarget RenderTarget => Render?.RenderTarget;
    #endregion

    #region ====Init Methods====

    /// <summary>
    /// The layer handlers are attached before the default layer is added, so the Default layer's
    /// object collection is hooked like any later one.
    /// </summary>
    protected CanvasBase()
    {
      // 初始化工厂
      RenderFactory = new SharpDX.Direct2D1.Factory(SharpDX.Direct2D1.FactoryType.SingleThreaded, DebugLevel);

      Layers = new LayerCollection(this);

      Layers.LayerAdded += (sender, args) =>
      {
        // Every object added to this layer from now on is routed through OnObjectAdded and
        // OnObjectRemoved.
        args.Data.Objects.ObjectAdded += OnObjectAdded;
        args.Data.Objects.ObjectRemoved += OnObjectRemoved;
        OnLayerAdded(sender, args);
      };

      Layers.LayerRemoved += (sender, args) =>
      {
        // Only the subscriptions are undone here; the layer's objects are not disposed by this
        // handler.
        args.Data.Objects.ObjectAdded -= OnObjectAdded;
        args.Data.Objects.ObjectRemoved -= OnObjectRemoved;
        OnLayerRemoved(sender, args);
      };

      // 添加默认图层
      Layers.Add(new CanvasLayer("Default")
      {
        Selected = true
      });

      _imageBackground = new ImageBackground(this);
      Background.Add(_imageBackground);
    }
    #endregion

    #region ====Events====

    /// <summary>
    /// 缩放比例改变事件
    /// </summary>
    public event EventHandler<ScaleChangedEventArgs> ScaleChanged;

    public event EventHandler<Exception> Error;

    public event EventHandler<ObjectEventArgs> ObjectSelectionChanged;
    public event EventHandler<ObjectEventArgs> ObjectAdded;
    public event EventHandler<ObjectEventArgs> ObjectRemoved;
    public event EventHandler<LayerEventArgs> LayerAdded;
    public event EventHandler<LayerEventArgs> LayerRemoved;

    private void OnObjectRemoved(object sender, ObjectEventArgs e)
    {
      // The selection handler is detached before subscribers run, and the object is disposed after
      // them, so ObjectRemoved handlers still see a live object but must not keep it.
      e.Data.SelectionChanged -= DataOnSelectionChanged;
      ObjectRemoved?.Invoke(sender, e);
      e.Data.Dispose();
    }

    private void OnObjectAdded(object sender, ObjectEventArgs e)
    {
      e.Data.SelectionChanged += DataOnSelectionChanged;
      ObjectAdded?.Invoke(sender, e);
    }

    private void OnLayerAdded(object sender, LayerEventArgs e)
    {
      LayerAdded?.Invoke(sender, e);
    }

    private void OnLayerRemoved(object sender, LayerEventArgs e)
    {
      LayerRemoved?.Invoke(sender, e);
    }

    private void OnObjectSelectionChanged(object sender, RoiObject obj)
    {
      ObjectSelectionChanged?.Invoke(sender, new ObjectEventArgs(obj));
    }

    private void DataOnSelectionChanged(object sender, EventArgs e)
    {
      if (sender is RoiObject obj)
      {
        // The object is passed as both sender and data of ObjectSelectionChanged.
        OnObjectSelectionChanged(obj, obj);
      }
    }

    private void OnScaleChanged(ScaleChangedEventArgs e)
    {
      ScaleChanged?.Invoke(this, e);
    }

    protected void OnError(Exception exception)
    {
      Error?.Invoke(this, exception);
    }
    #endregion

    #region ====Paint Methods====

    public abstract void Paint();

    /// <summary>
    /// Returns before Clear when the view port is empty, so the target keeps its previous content.
    /// </summary>
    protected void Paint(RenderTarget renderRenderTarget, IViewPort viewPort)
    {
      if (viewPort.IsEmpty)
      {
        return;
      }

      renderRenderTarget.Clear(BackColor.ToD2DColor());

      renderRenderTarget.TransformAction(() =>
      {
        // 构造绘制上下文
        var context = new PaintContext(renderRenderTarget, viewPort, LockObj);

        // 绘制背景
        foreach (var paint in Background)
        {
          paint.Paint(context);
        }

        // 绘制图层对象
        foreach (var o in Layers.Where(d => d.Visible).SelectMany(d => d.Objects))
        {
          o.Paint(context);
        }

        // 绘制覆盖层对象
        foreach (var paint in Overlays)
        {
          paint.Paint(context);
        }
        
        PaintPostContent(context);
      });
    }

    /// <summary>
    /// 绘制后的扩展接口
    /// </summary>
    protected abstract void PaintPostContent(PaintContext e);

    /// <summary>
    /// Repaints synchronously on the calling thread rather than scheduling a repaint.
    /// </summary>
    public void Invalidate()
    {
      Paint();
    }

    #endregion

    #region ====视窗操控==== 

    /// <summary>
    /// Returns without any event when there is no content or the view port is empty; otherwise
    /// ScaleChanged is raised even if the fit leaves the scale unchanged.
    /// </summary>
    public void FitView()
    {
      // 获取内容范围
      var rect = GetContentRect();
      if (rect.IsEmpty || ViewPort.IsEmpty)
      {
        return;
      }

      // 原始缩放系数和偏移
      var oldValue = Scale;

      ViewPort.FitContentView(rect);

      // 缩放比例
      OnScaleChanged(new ScaleChangedEventArgs(oldValue, Scale));
      Invalidate();
    }

    public void FitFill()
    {
      // 获取内容范围
      var rect = GetContentRect();
      if (rect.IsEmpty || ViewPort.IsEmpty)
      {
        return;
      }

      // 原始缩放系数
      var oldValue = Scale;

      ViewPort.FitContentFillView(rect);

      // 缩放比例
      OnScaleChanged(new ScaleChangedEventArgs(oldValue, Scale));
      Invalidate();
    }

    /// <summary>
    /// Places the centre of the content rectangle at the centre of the control without changing the
    /// scale, so no ScaleChanged is raised.
    /// </summary>
    public void MoveToCenterView()
    {
      // 获取内容范围
      var rect = GetContentRect();
      if (rect.IsEmpty || ViewPort.IsEmpty)
      {
        return;
      }

      ViewPort.MoveViewToPoint(
        GdiDrawingHelper.GetCenterF(rect),
        ViewPort.GetCtrlCenter()
      );

      Invalidate();
    }

    /// <summary>
    /// 设置缩放比例
    /// </summary>
    /// <param name="scale">缩放比例</param>
    /// <param name="ctrlPoint">窗体相对点位置</param>
    public void SetScale(float scale, PointF ctrlPoint)
    {
      // Exact float comparison, so a value that differs only by rounding still triggers a rescale
      // and a repaint.
      if (scale == Scale)
      {
        return;
      }

      var oldValue = Scale;

      ViewPort.SetScale(scale, ctrlPoint);

      OnScaleChanged(new ScaleChangedEventArgs(oldValue, scale));
      Invalidate();
    }

    /// <summary>
    /// 设置缩放比例
    /// </summary>
    /// <param name="scale">需要设置的缩放系数</param>
    /// <param name="p">居中位置</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException"></exception>
    public void SetScale(float scale, PositionType p = PositionType.CenterView)
    {
      if (scale == Scale)
      {
        return;
      }

      var oldValue = Scale;

      switch (p)
      {
        // The Scale setter raises ScaleChanged itself, so only the CenterView branch raises it
        // explicitly.
        case PositionType.Default:
          {
            Scale = scale;
          }break;
        case PositionType.CenterView:
          {
            ViewPort.SetScale(scale, ViewPort.GetCtrlCenter());
            OnScaleChanged(new ScaleChangedEventArgs(oldValue, scale));
          }break;
        default:
          // Thrown before Invalidate, with the scale left unchanged.
          throw new ArgumentOutOfRangeException(nameof(p), p, null);
      }

      Invalidate();
    }

    /// <summary>
    /// 移动视窗到指定位置
    /// </summary>
    /// <param name="realPoint">真实坐标</param>
    /// <param name="ctrlPoint">屏幕相对点位置</param> 
    public void MoveViewToPoint(PointF realPoint, PointF ctrlPoint)
    {
      ViewPort.MoveViewToPoint(realPoint, ctrlPoint);
      Invalidate();
    }

    #endregion

    #region ====图像操控 ====

    [Obsolete("Use SetBackgroundImage Method Instead.")]
    public void SetInitBitmap(Bitmap bitmap, RectangleF displayRegion)
    {
      // Keeps the old behaviour of this method: no view fitting and no repaint, both left to the
      // caller.
      SetBackgroundImage(bitmap, false, FitViewPort.No, displayRegion);
    }

    /// <summary>
    /// 设置背景图片
    /// </summary>
    /// <param name="bitmap">位图资源</param>
    /// <param name="invalidate">刷新窗体</param>
    /// <param name="fitViewPort">适配视图</param>
    /// <param name="displayRegion">绘制范围</param>
    /// <returns></returns>
    public void SetBackgroundImage(Bitmap bitmap, bool invalidate = true, FitViewPort fitViewPort = FitViewPort.FirstOnly, RectangleF displayRegion = default)
    {
      // A null bitmap clears the background instead of setting it.
      if (bitmap == null)
      {
        ClearBackgroundImage(invalidate);
        return;
      }

      if (displayRegion.IsEmpty)
      {
        // A default (empty) region is replaced by the bitmap's full rectangle.
        displayRegion = bitmap.GetFullRect();
      }

      // 是否首张
      var isFirst = _imageBackground.Image == null;

      _imageBackground.Image = bitmap;
      _imageBackground.DisplayRegion = displayRegion;

      // FirstOnly fits only when there was no image before, Yes always fits, and No skips fitting.
      // For example, a second image loaded with FirstOnly keeps the current zoom and pan. Fitting
      // here raises no ScaleChanged.
      switch (fitViewPort)
      {
        case FitViewPort.FirstOnly when isFirst:
        case FitViewPort.Yes:
          ViewPort.FitContentView(displayRegion);
          break;
      }

      if (invalidate)
      {
        Invalidate();
      }
    }

    public void ClearBackgroundImage(bool invalidate = true)
    {
      _imageBackground.Image = null;
      if (invalidate)
      {
        Invalidate();
      }
    }
    #endregion

    #region ====通用方法====

    /// <summary>
    /// 获取画布上所有对象。
    /// </summary>
    public IReadOnlyList<RoiObject> GetAllObjects() => Layers.SelectMany(d => d.Objects).ToArray();

    /// <summary>
    /// 获取画布内容范围（含所有绘制对象）。
    /// </summary>
    public RectangleF GetContentRect()
    {
      // Unions the non-empty bounds of all objects and of the background and overlay painters that
      // expose bounds. Example: (0,0,100,50) and (80,-10,40,40) give left 0, top -10, right 120,
      // bottom 50, which is a 120×60 rectangle.
      var rects = new IEnumerable<IBounds>[]
      {
        GetAllObjects(),
        Background.OfType<IBounds>(),
        Overlays.OfType<IBounds>(),
      }.SelectMany(d => d.Select(dd => dd.GetBounds()))
        .Where(d => !d.IsEmpty)
        .ToArray();

      if (rects.Length < 1)
      {
        // An empty result makes FitView, FitFill and MoveToCenterView return early.
        return RectangleF.Empty;
      }
      return RectangleF.FromLTRB(
        rects.Min(d => d.Left),
        rects.Min(d => d.Top),
        rects.Max(d => d.Right),
        rects.Max(d => d.Bottom));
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

      // Objects are disposed first and the render provider last; the disposing flag is not
      // consulted.
      foreach (var o in GetAllObjects())
      {
        o?.Dispose();
      }

      foreach (var paint in Overlays.OfType<IDisposable>())
      {
        paint?.Dispose();
      }

      foreach (var paint in Background.OfType<IDisposable>())
      {
        paint?.Dispose();
      }

      Render?.Dispose();
    }

    #endregion
    

  }

}
