/*
 * Lists the flaw types the inspector reports, with the inspector's own numbers. FlawTypeHelper
 * reads the attributes by reflection: FlawTypeCategory sets a type's group, FlawValueUnit sets how
 * its value is shown, and Description sets its shown name. The numbers have gaps: 20–22 are
 * unused, and the list then jumps to 180, 190, 200–221 and 1401–1404. A reported number that
 * matches no member becomes an unnamed value, so FlawTypeHelper finds no attribute for it: it
 * falls in 其他, has no unit and is shown as its number.
 */
using System.ComponentModel;

namespace DaldeZo.Common.Dto
{
    /// <summary>
    /// 缺陷类型, as the flaw inspector reports it (FlawInspector.Flaw.Type; its numbers are those of
    /// FlawInspector.FlawType). Each type carries its group and the unit of its value.
    /// </summary>
    public enum FlawType
    {
        /// <summary>
        /// Not reported for a flaw; where a type is chosen as a filter it stands for all types.
        /// </summary>
        [Description("未知")]
        Unkown = -1,
        /// <summary>
        /// Has no group attribute, so GetCategory puts it in 其他. It is still listed in FlawTypes;
        /// Unkown is the only member left out of that list.
        /// </summary>
        正常 = 0,
        /// <summary>
        /// Types with no FlawValueUnit attribute, such as this one, get FlawValueUnitType.None and
        /// are shown as "-".
        /// </summary>
        [FlawTypeCategory(FlawCategory.开短路)]
        开路 = 1,
        [FlawTypeCategory(FlawCategory.开短路)]
        短路 = 2,
        [FlawTypeCategory(FlawCategory.线路)]
        线路针孔 = 3,
        [FlawTypeCategory(FlawCategory.铜面)]
        铜面针孔 = 4,
        [FlawTypeCategory(FlawCategory.残铜), FlawValueUnit(FlawValueUnitType.Physical)]
        残铜 = 5,
        /// <summary>
        /// Paired members, such as this one and 焊盘大小, split one kind of flaw by unit: a Percent
        /// version for a ratio and a Physical version for a length.
        /// </summary>
        [FlawTypeCategory(FlawCategory.焊盘), FlawValueUnit(FlawValueUnitType.Percent)]
        焊盘比例 = 6,
        [FlawTypeCategory(FlawCategory.焊盘), FlawValueUnit(FlawValueUnitType.Physical)]
        焊盘大小 = 7,
        [FlawTypeCategory(FlawCategory.焊盘)]
        焊盘凸铜 = 8,
        [FlawTypeCategory(FlawCategory.焊盘)]
        焊盘缺口 = 9,
        [FlawTypeCategory(FlawCategory.钻孔), FlawValueUnit(FlawValueUnitType.Physical)]
        钻孔偏移 = 10,
        /// <summary>
        /// This is the only type whose value is an angle.
        /// </summary>
        [FlawTypeCategory(FlawCategory.钻孔), FlawValueUnit(FlawValueUnitType.Angle)]
        钻孔破损 = 11,
        [FlawTypeCategory(FlawCategory.钻孔)]
        漏钻 = 12,
        [FlawTypeCategory(FlawCategory.钻孔)]
        孔塞 = 13,
        [FlawTypeCategory(FlawCategory.隔离圈)]
        隔离圈凸铜 = 14,
        [FlawTypeCategory(FlawCategory.隔离圈)]
        隔离圈缺口 = 15,
        [FlawTypeCategory(FlawCategory.孔环)]
        孔环凸铜 = 16,
        [FlawTypeCategory(FlawCategory.孔环)]
        孔环缺口 = 17,
        [FlawTypeCategory(FlawCategory.铜面)]
        铜面缺口 = 18,
        [FlawTypeCategory(FlawCategory.铜面)]
        铜面凸铜 = 19,
        /// <summary>
        /// This member is grouped under 开短路, not under 线路.
        /// </summary>
        [FlawTypeCategory(FlawCategory.开短路), FlawValueUnit(FlawValueUnitType.Physical)]
        最小线距 = 23,
        [FlawTypeCategory(FlawCategory.SMT)]
        SMT缺口 = 24,
        [FlawTypeCategory(FlawCategory.SMT)]
        SMT凸铜 = 25,
        [FlawTypeCategory(FlawCategory.SMT)]
        SMT针孔 = 26,
        [FlawTypeCategory(FlawCategory.SMT), FlawValueUnit(FlawValueUnitType.Percent)]
        SMT粗细_比例 = 27,
        [FlawTypeCategory(FlawCategory.SMT), FlawValueUnit(FlawValueUnitType.Physical)]
        SMT粗细_像素 = 28,
        [FlawTypeCategory(FlawCategory.残铜), FlawValueUnit(FlawValueUnitType.Physical)]
        基板残铜 = 29,
        [FlawTypeCategory(FlawCategory.开短路)]
        微短 = 30,
        /// <summary>
        /// These follow the inspector's own numbers, so the gap after 30 must stay as it is.
        /// </summary>
        [FlawTypeCategory(FlawCategory.铜面)]
        独立铜面缺口 = 180,
        [FlawTypeCategory(FlawCategory.铜面)]
        独立铜面凸铜 = 190,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Percent)]
        线路缺口_比例 = 200,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Physical)]
        线路缺口_像素 = 201,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Percent)]
        线路凸铜_比例 = 210,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Physical)]
        线路凸铜_像素 = 211,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Physical)]
        线粗细_粗 = 220,
        [FlawTypeCategory(FlawCategory.线路), FlawValueUnit(FlawValueUnitType.Physical)]
        线粗细_细 = 221,
        /// <summary>
        /// The four isolation ring size checks come in two pairs. Two are ratio checks (Percent)
        /// and two are length checks (Physical).
        /// </summary>
        [FlawTypeCategory(FlawCategory.隔离圈), FlawValueUnit(FlawValueUnitType.Percent)]
        隔离圈比例大 = 1401,
        [FlawTypeCategory(FlawCategory.隔离圈), FlawValueUnit(FlawValueUnitType.Percent)]
        隔离圈比例小 = 1402,
        [FlawTypeCategory(FlawCategory.隔离圈), FlawValueUnit(FlawValueUnitType.Physical)]
        隔离圈大 = 1403,
        [FlawTypeCategory(FlawCategory.隔离圈), FlawValueUnit(FlawValueUnitType.Physical)]
        隔离圈小 = 1404,
    }
}
