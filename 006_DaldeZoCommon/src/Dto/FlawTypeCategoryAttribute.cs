/*
 * Attribute that stores a FlawCategory, given once to the constructor and readable afterwards
 * only.
 */
using System;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷类型 分组 目前有包含关系
    /// </summary>
    public class FlawTypeCategoryAttribute : Attribute
    {
        public FlawCategory FlawCategory { get; }
        public FlawTypeCategoryAttribute(FlawCategory flawCategory)
        {
            this.FlawCategory = flawCategory;

        }
    }
}
