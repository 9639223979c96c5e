using System.ComponentModel;

namespace DaldeZo.Common.Material
{
    /// <summary>
    /// 前处理检测相关配置信息
    /// </summary>
    public class PerCheckParams
    {
        /// <summary>
        /// 扫描图片对应的资料最大偏移范围 简称SearchRange
        /// </summary>
        [DisplayName("MaxOffset (SearchRange)")]
        public int MaxOffset { get; set; } = 5;
        /// <summary>
        /// 匹配度
        /// </summary>
        public float MinMatch { get; set; } = 0.9f;

        /// <summary>
        /// 合并缺陷半径
        /// </summary>
        public int MergeRadius { get; set; } = 20;
        /// <summary>
        /// 单块缺陷最大数量 大于该数值 直接不合并已有的缺陷
        /// </summary>
        public int MaxFlawNumPerBlock { get; set; } = 100;
        /// <summary>
        /// CAD 切圆圈 
        /// </summary>
        public int CutCADConvexCornerSize { get; set; } = 3;
        /// <summary>
        /// CAD 切小孔
        /// </summary>
        public int CutCADConcaveCornerSize { get; set; } = 3;
        /// <summary>
        /// 相同类型掩码R值，附近N内类推，提高效率。若设置为0，则禁用
        /// </summary>
        public int SameTypeIgnoreRadius { get; set; } = 200;
        /// <summary>
        /// 遮罩点倍数
        /// </summary>
        public float MaskExpandTimes { get; set; } = 0;
        /// <summary>
        /// 是否启用选框遮罩
        /// </summary>
        public bool EnableSelectedMask { get; set; } = false;

        /// <summary>
        /// 是否禁用匹配
        /// </summary>
        public bool NoSearchAcc { get; set; } = false;
    }

}
