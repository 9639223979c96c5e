/*
 * Key event arguments with an extra IsHandled flag for marking the key as consumed.
 */
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  public class CanvasKeyEventArgs : KeyEventArgs
  {
    public CanvasKeyEventArgs(Keys keys) : base(keys)
    {
    }

    /// <summary>
    /// 控制键是否已处理（大于手动模式优先级）
    /// </summary>
    public bool IsHandled { get; set; }
  }
}
