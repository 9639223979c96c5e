using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// View-port operations: centre, rectangles, moving, scaling and fitting content.
  /// </summary>
  public static class ViewPortExt
  {
    public static PointF GetCtrlCenter(this IViewPort viewPort)
    {
      return new PointF(viewPort.ViewPortSize.Width / 2, viewPort.ViewPortSize.Height / 2);
    }

    /// <summary>
    /// The control area in control coordinates.
    /// </summary>
    public static RectangleF GetViewRect(this IViewPort viewPort)
    {
      return new RectangleF(PointF.Empty, viewPort.ViewPortSize);
    }

    /// <summary>
    /// The content area the control shows.
    /// </summary>
    public static RectangleF GetRealRect(this IViewPort viewPort)
    {
      return viewPort.ToRealRect(viewPort.GetViewRect());
    }

    public static RectangleF ToRealRect(this IViewPort viewPort, RectangleF ctrlRect)
    {
      var p1 = viewPort.ToRealPoint(ctrlRect.Location);
      var p2 = viewPort.ToRealPoint(new PointF(ctrlRect.Right, ctrlRect.Bottom));
      return RectangleF.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
    }

    /// <summary>
    /// Moves the view so that realPoint shows at ctrlPoint.
    /// </summary>
    public static void MoveViewToPoint(this IViewPort viewPort, PointF realPoint, PointF ctrlPoint)
    {
      viewPort.PhysicalOffset = new PointF(ctrlPoint.X - realPoint.X * viewPort.Scale, ctrlPoint.Y - realPoint.Y * viewPort.Scale);
    }

    /// <summary>
    /// Changes the scale keeping the content under ctrlPoint in place.
    /// </summary>
    public static void SetScale(this IViewPort viewPort, float scale, PointF ctrlPoint)
    {
      var realPoint = viewPort.ToRealPoint(ctrlPoint);
      viewPort.Scale = scale;
      viewPort.MoveViewToPoint(realPoint, ctrlPoint);
    }

    /// <summary>
    /// Scales and centres rect so that all of it shows.
    /// </summary>
    public static void FitContentView(this IViewPort viewPort, RectangleF rect)
    {
      viewPort.FitContentView(rect, 0, 0);
    }

    /// <summary>
    /// Scales and centres rect so that all of it shows, keeping paddingX and paddingY control
    /// pixels free on each side.
    /// </summary>
    public static void FitContentView(this IViewPort viewPort, RectangleF rect, float paddingX, float paddingY)
    {
      Fit(viewPort, rect, paddingX, paddingY, false);
    }

    /// <summary>
    /// Scales and centres rect so that it fills the control; parts of it may be cut off.
    /// </summary>
    public static void FitContentFillView(this IViewPort viewPort, RectangleF rect)
    {
      Fit(viewPort, rect, 0, 0, true);
    }

    private static void Fit(IViewPort viewPort, RectangleF rect, float paddingX, float paddingY, bool fill)
    {
      var width = viewPort.ViewPortSize.Width - paddingX * 2;
      var height = viewPort.ViewPortSize.Height - paddingY * 2;
      // Nothing to fit into, or nothing to fit.
      if (rect.Width <= 0 || rect.Height <= 0 || width <= 0 || height <= 0)
      {
        return;
      }

      var scaleX = width / rect.Width;
      var scaleY = height / rect.Height;
      viewPort.Scale = fill ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
      viewPort.MoveViewToPoint(rect.GetCenterF(), viewPort.GetCtrlCenter());
    }
  }
}
