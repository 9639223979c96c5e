namespace DaldeZo.Common.Material
{
    /// <summary>
    /// A value type: copies made by assignment or passing are independent, so From changes only the
    /// instance it is called on.
    /// </summary>
    public struct ThreshParam
    {
        /// <summary>
        /// 铜膜/金手指/阻焊图像的灰度阈值 从原始输入图像中拿掉孔和掩模以后 然后铜与阻焊阈值
        /// </summary>
        public int MaskThresh;
        /// <summary>
        /// 铜和PCB基板的阈值系数 铜的阈值
        /// </summary>
        public float ThreshRatio1;
        /// <summary>
        /// 铜和阻焊的分离阈值系数 阻焊的阈值
        /// </summary>
        public float ThreshRatio2;
        /// <summary>
        /// 通道
        /// </summary>
        public ColorChannel ColorChannel;
        /// <summary>
        /// 基板颜色
        /// </summary>
        public int BlackValue;
        /// <summary>
        /// 板颜色：界定用
        /// </summary>
        public int BoardValue;
        /// <summary>
        /// 铜膜颜色
        /// </summary>
        public int CopperValue;
        /// <summary>
        /// 拓展边宽度
        /// </summary>
        public int EdgeWidth;
        /// <summary>
        /// 铜的灰度阈值
        /// </summary>
        public int Thresh1;
        /// <summary>
        /// 阻焊的灰度阈值
        /// </summary>
        public int Thresh2;
        /// <summary>
        /// 保留弱残留
        /// </summary>
        public bool KeepWeekResidual;
        /// <summary>
        /// 去除经拓展边界后的残留
        /// </summary>
        public bool RemoveResidualAtExtendBorder;
        /// <summary>
        /// 无效条件
        /// <para>铜膜颜色=0或阈值&lt;=0</para>
        /// </summary>
        public bool IsEmpty => CopperValue == 0 || Thresh1 < 1;

        /// <summary>
        /// An explicit parameterless constructor needs C# 10 or later; it sets the channel to R,
        /// while default(ThreshParam) leaves it at B (0).
        /// </summary>
        public ThreshParam()
        {
            this.MaskThresh = 0;
            this.ThreshRatio1 = 0;
            this.ThreshRatio2 = 0;
            this.BlackValue = 0;
            this.BoardValue = 0;
            this.CopperValue = 0;
            this.EdgeWidth = 0;
            this.Thresh1 = 0;
            this.Thresh2 = 0;
            this.KeepWeekResidual = false;
            this.RemoveResidualAtExtendBorder = false;
            this.ColorChannel=ColorChannel.R;
        }

        /// <summary>
        /// 从分层参数直接赋值，仅自动顶层使用
        /// </summary>
        public void From(ColorExtractParam color)
        {
            MaskThresh = color.GrayValue;
            // The cast keeps the number as is: 0 to 5 map to B through R_G__B, and an undefined
            // number passes through unchecked.
            this.ColorChannel=(ColorChannel)color.SelectedChannel;
            BlackValue = 0;
            BoardValue = 30;
            CopperValue = 200;
            // Both thresholds take the same grey value, so IsEmpty holds after this call only when
            // that value is below 1.
            Thresh1 = color.GrayValue;
            Thresh2 = color.GrayValue;
            // With the fixed board 30 and copper 200, the ratio places the grey value between
            // them: grey 115 gives (115-30)/170 = 0.5. It is below 0 when grey is under 30 and
            // above 1 over 200.
            ThreshRatio1 = (color.GrayValue-30) / (200 - 30f);
            ThreshRatio2 = 1f;
            KeepWeekResidual = true;
            RemoveResidualAtExtendBorder=false;
            EdgeWidth = 10;
        }
    }

}
