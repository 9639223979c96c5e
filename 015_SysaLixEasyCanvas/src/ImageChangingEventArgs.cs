/*
 * Event arguments raised before a change, carrying the canvas and the new GDI+ bitmap as given at
 * construction.
 */
using System;
using System.Drawing;

namespace SysaLix.EasyCanvas
{
  public class ImageChangingEventArgs : EventArgs
  {
    public ImageChangingEventArgs(CanvasBase canvas, Bitmap newImage)
    {
      Canvas = canvas;
      NewImage = newImage;
    }

    /// <summary>
    /// 画布控件
    /// </summary>
    public CanvasBase Canvas { get; }

    /// <summary>
    /// 新的图片源
    /// </summary>
    public Bitmap NewImage { get; }
  }
}
