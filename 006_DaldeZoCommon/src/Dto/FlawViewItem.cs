/*
 * Wraps a FlawItem for display. The constructor looks up the unit type and description for its
 * FlawType through FlawTypeHelper, then formats the value once with the given pixel size. Index
 * and FlawValue read through to the wrapped item, while Name and FormattedValue stay fixed after
 * construction.
 */
using System;

namespace DaldeZo.Common.Dto
{
    public class FlawViewItem
    {
        public FlawItem FlawItem { get; }
        /// <summary>
        /// 从1开始编号，只用于显示
        /// </summary>
        public int Index => this.FlawItem.Index + 1;
        /// <summary>
        /// 缺陷名字
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// 缺陷数值
        /// </summary>
        public float FlawValue => this.FlawItem.FlawValue;
        /// <summary>
        /// 缺陷数值（带单位）
        /// </summary>
        public string FormattedValue { get; }
        /// <summary>
        /// 缺陷值单位类型
        /// </summary>
        public FlawValueUnitType ValueUnitType { get; }

        private string GetFormattedValue(float pixelSize)
        {
            switch (this.ValueUnitType)
            {
                case FlawValueUnitType.Percent:
                    // P0 formats a fraction as a whole percentage, so 0.35 shows as about 35%.
                    return string.Format("{0:P0}", this.FlawValue);
                case FlawValueUnitType.Physical:
                    // Example: FlawValue 2 with pixelSize 0.0127 gives 2 / 0.0254 * 0.0127 = 1.00
                    // mil.
                    return string.Format("{0:F2} mil", this.FlawValue / 0.0254f * pixelSize);
                case FlawValueUnitType.Angle:
                    return string.Format("{0:F1} Deg", this.FlawValue);
            }
            // Any unit type not matched above is shown as "-".
            return "-";
        }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool Selected { get; set; }

        public FlawViewItem(FlawItem flawItem, float pixelSize)
        {
            this.FlawItem = flawItem;
            this.ValueUnitType = FlawTypeHelper.GetValueUnitType(this.FlawItem.FlawType);
            this.Name = FlawTypeHelper.GetDesc(FlawItem.FlawType);
            // This must run after ValueUnitType is assigned, because GetFormattedValue switches on
            // it.
            this.FormattedValue = GetFormattedValue(pixelSize);
        }
    }
}
