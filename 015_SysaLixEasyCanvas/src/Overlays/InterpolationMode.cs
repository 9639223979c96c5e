using SysaLix.EasyCanvas;

namespace SysaLix.EasyCanvas.Overlays
{
    /// <summary>
    /// 插值模式
    /// </summary>
    public enum InterpolationMode
    {
        /// <summary>
        /// 自动
        /// </summary>
        Auto,
        /// <summary>
        /// 线性插值
        /// </summary>
        Linear,
        /// <summary>
        /// 最近邻值插入
        /// </summary>
        NearestNeighbor,
        /// <summary>
        /// 高质量三次插值（缩小时）
        /// </summary>
        HighQualityCubic
    }
}
