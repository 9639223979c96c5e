/*
 * Canvas that renders into a fixed-size WIC bitmap, exposed as Bitmap. The constructor installs
 * the render provider and sizes the view port to the bitmap. Paint does nothing until the provider
 * is ready, draws between BeginDraw and EndDraw and then presents. Exceptions from EndDraw and
 * Present go to the Error event instead of propagating.
 */
using System;
using System.Drawing;
using SysaLix.EasyCanvas.Render;
using SharpDX.WIC;

namespace SysaLix.EasyCanvas
{
  public class OffScreenCanvas : CanvasBase
  {
    private readonly WicRenderProvider _render;

    /// <summary>
    /// 离屏渲染位图资源
    /// </summary>
    public SharpDX.WIC.Bitmap Bitmap => _render.Bitmap;

    #region ====Init Methods====

    public OffScreenCanvas(int width, int height)
    {
      _render = new WicRenderProvider(width, height);
      Render = _render;

      // Without this size the view port would be empty and Paint would draw nothing.
      ViewPort.ViewPortSize = new SizeF(width, height);
    }
    #endregion


    public override void Paint()
    {
      if (!Render.IsReady) return;

      Render.RenderTarget.BeginDraw();
      Paint(Render.RenderTarget, ViewPort);

      try
      {
        Render.RenderTarget.EndDraw();
        Render.Present();
      }
      catch (Exception exception)
      {
        OnError(exception);
      }

    }

    protected override void PaintPostContent(PaintContext e)
    {
      

    }
  }
}
