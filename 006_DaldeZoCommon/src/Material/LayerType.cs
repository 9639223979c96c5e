namespace DaldeZo.Common.Material
{
    /// <summary>
    /// 层别类型 of a material layer.
    /// </summary>
    public enum LayerType
    {
        /// <summary>
        /// 外层
        /// </summary>
        Outer,
        /// <summary>
        /// 内层
        /// </summary>
        Inner,
    }
}
