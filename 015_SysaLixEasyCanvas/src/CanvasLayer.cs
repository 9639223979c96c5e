/*
 * A named layer that owns an ObjectCollection created with a back-reference to itself. Visible
 * defaults to true and is the flag CanvasBase checks when painting. Canvas and Selected have
 * internal setters, so only code inside this assembly assigns them.
 */
using SysaLix.EasyCanvas.Collections;

namespace SysaLix.EasyCanvas
{
  public class CanvasLayer
  {

    /// <summary>
    /// 禁用状态（同时隐藏和屏蔽内部功能实现）
    /// </summary>
    public bool Disable
    {
      get;
      set;
    }

    /// <summary>
    /// 层名
    /// </summary>
    public string Name
    {
      get;
      set;
    } = string.Empty;

    /// <summary>
    /// 可见性
    /// </summary>
    public bool Visible
    {
      get;
      set;
    } = true;

    /// <summary>
    /// 包含对象列表
    /// </summary>
    public ObjectCollection Objects { get; }

    /// <summary>
    /// 父级监视画布
    /// </summary>
    public CanvasBase Canvas
    {
      get;
      internal set;
    }

    /// <summary>
    /// 选中状态
    /// </summary>
    public bool Selected
    {
      get;
      internal set;
    }

    #region ====Init Methods====


    public CanvasLayer()
    {
      Objects = new ObjectCollection(this);
    }

    public CanvasLayer(string name) : this()
    {
      Name = name;
    }

    #endregion
  }
}
