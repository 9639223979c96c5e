/*
 * Event arguments that carry the layer that was added or removed.
 */
namespace SysaLix.EasyCanvas
{
  public class LayerEventArgs : EventArgs<CanvasLayer>
  {
    public LayerEventArgs(CanvasLayer data) : base(data)
    {
    }
  }
}
