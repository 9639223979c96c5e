/*
 * Copies button, clicks, position and wheel delta from a WinForms mouse event and adds the view
 * port it belongs to, plus an IsHandled flag.
 */
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  public class CanvasMouseEventArgs : MouseEventArgs
  {
    public CanvasMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta)
    {
    }

    public CanvasMouseEventArgs(MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
    {

    }

    public CanvasMouseEventArgs(MouseEventArgs e, IViewPort viewPort) : this(e)
    {
      ViewPort = viewPort;
    }

    public IViewPort ViewPort
    {
      get; set;
    }

    /// <summary>
    /// 手动已处理（手动模式优先级最低）
    /// </summary>
    public bool IsHandled { get; set; }
  }
}
