/*
 * Event arguments that carry a single ROI object.
 */
namespace SysaLix.EasyCanvas
{
  public class ObjectEventArgs : EventArgs<RoiObject>
  {
    public ObjectEventArgs(RoiObject data) : base(data)
    {
    }
  }
}
