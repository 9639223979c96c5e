using System.Drawing;

namespace DaldeZo.Common.Dto
{
    public class FlawItem
    {
        /// <summary>
        /// 缺陷序号 0，1，2，3...
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 缺陷类型
        /// </summary>
        public FlawType FlawType { get; set; }
        /// <summary>
        /// 缺陷源头
        /// </summary>
        public FlawSource FlawSource { get; set; }
        /// <summary>
        /// 缺陷值(面积,亮度差值等)
        /// </summary>
        public float FlawValue { get; set; }
        /// <summary>
        /// 缺陷所在块 列号-行号
        /// </summary>
        public Point BlockId { get; set; }
        /// <summary>
        /// 缺陷全局位置
        /// </summary>
        public PointF GlobalPos { get; set; }

        /// <summary>
        /// Nothing in this type says how this differs from GlobalPos or FlawPos.
        /// </summary>
        public PointF SamplePos { get; set; }
        /// <summary>
        /// 缺陷实际大小/位置/或坐标
        /// </summary>
        public PointF FlawPos { get; set; }
        /// <summary>
        /// 缺陷实CAD全局位置
        /// </summary>
        public PointF GlobalCADPos{ get; set; }
        /// <summary>
        /// 孔类型还是线条？
        /// </summary>
        public ObjectType ObjectType { get; set; }
        /// <summary>
        /// 是否忽略此缺陷
        /// </summary>
        public bool IsIgnored { get; set; }
        /// <summary>
        /// 检查特征
        /// </summary>
        public string FilterName { get; set; }
        /// <summary>
        /// 忽略原因
        /// </summary>
        public string IgnoredReason { get; set; }
        /// <summary>
        /// 下次见到此刻 若IgnoreTag相同则被忽略 一般最大值不超过1
        /// </summary>
        public string IgnoreTag { get; set; }
    }
}
