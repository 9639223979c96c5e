namespace SysaLix.Imaging.Utility
{
    /// <summary>
    /// Z 字型遍历的起始角
    /// </summary>
    public enum StartPos
    {
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }

    /// <summary>
    /// Z 字型遍历的主方向
    /// </summary>
    public enum Direction
    {
        X,
        Y
    }
}
