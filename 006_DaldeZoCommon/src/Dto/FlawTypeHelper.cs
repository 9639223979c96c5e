using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷类型信息: the name, group and value unit of each flaw type, read once from the attributes
    /// on <see cref="FlawType"/>.
    /// </summary>
    public static class FlawTypeHelper
    {
        private static readonly Dictionary<FlawType, FieldInfo> Fields = typeof(FlawType)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(f => (FlawType)f.GetValue(null));

        /// <summary>
        /// Every flaw type (not <see cref="FlawType.Unkown"/>) with its name.
        /// </summary>
        public static IReadOnlyDictionary<FlawType, string> FlawTypes { get; } = Fields.Keys
            .Where(d => d != FlawType.Unkown)
            .ToDictionary(d => d, GetDesc);

        /// <summary>
        /// Every group with the flaw types in it.
        /// </summary>
        public static IReadOnlyDictionary<FlawCategory, FlawType[]> Category { get; } = Enum.GetValues(typeof(FlawCategory))
            .Cast<FlawCategory>()
            .ToDictionary(c => c, c => FlawTypes.Keys.Where(t => GetCategory(t) == c).ToArray());

        /// <summary>
        /// The group of a flaw type; a type without one is in <see cref="FlawCategory.其他"/>.
        /// </summary>
        public static FlawCategory GetCategory(FlawType flawType) =>
            GetAttribute<FlawTypeCategoryAttribute>(flawType)?.FlawCategory ?? FlawCategory.其他;

        /// <summary>
        /// The unit of a flaw type's value; <see cref="FlawValueUnitType.None"/> when it has none.
        /// </summary>
        public static FlawValueUnitType GetValueUnitType(FlawType flawType) =>
            GetAttribute<FlawValueUnitAttribute>(flawType)?.FlawValueUnitType ?? FlawValueUnitType.None;

        /// <summary>
        /// The shown name of a flaw type: its description, else its member name, else its number.
        /// </summary>
        public static string GetDesc(FlawType flawType) =>
            GetAttribute<DescriptionAttribute>(flawType)?.Description ?? flawType.ToString();

        private static T GetAttribute<T>(FlawType flawType) where T : Attribute =>
            Fields.TryGetValue(flawType, out var field) ? field.GetCustomAttribute<T>() : null;
    }
}
