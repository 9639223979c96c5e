namespace DaldeZo.Common.Material
{
    /// <summary>
    /// 颜色提取方式 of <see cref="ColorExtractParam"/>.
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// 单通道灰度 (GrayValue on SelectedChannel)
        /// </summary>
        Gray,
        /// <summary>
        /// 三通道颜色 (ColorValue1..3 with ErrValue1..3)
        /// </summary>
        Color,

        // Names other parts use for the types above.
        GrayDeviation = Gray,
        TripleChannel = Color,
    }
}
