namespace SysaLix.EasyCanvas
{
    /// <summary>
    /// Values differ from Overlays.InterpolationMode, so convert by name, not integer.
    /// </summary>
    public enum BitmapInterpolationMode
    {
        /// <summary>
        /// 最近邻值插入
        /// </summary>
        NearestNeighbor,
        /// <summary>
        /// 线性插值
        /// </summary>
        Linear
    }
}
