using SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas
{
  public static class ResourceCheck
  {
    /// <summary>
    /// Whether a Direct2D resource can still be drawn with a render target of this factory: it
    /// exists, is not disposed and was made by the same factory.
    /// </summary>
    public static bool CheckResource(Factory factory, Resource resource)
    {
      return factory != null
             && resource != null
             && !resource.IsDisposed
             && resource.Factory != null
             && resource.Factory.NativePointer == factory.NativePointer;
    }
  }
}
