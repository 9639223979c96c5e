namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷值单位类型: how <see cref="FlawViewItem"/> shows a flaw value.
    /// </summary>
    public enum FlawValueUnitType
    {
        /// <summary>
        /// 无单位, shown as "-"
        /// </summary>
        None,
        /// <summary>
        /// 比例
        /// </summary>
        Percent,
        /// <summary>
        /// 像素长度, shown in mil
        /// </summary>
        Physical,
        /// <summary>
        /// 角度
        /// </summary>
        Angle,
    }
}
