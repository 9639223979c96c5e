using System.ComponentModel;

namespace Utility
{
    /// <summary>
    /// MaterialDef is zero, so an unset or default value falls back to the material's own setting.
    /// </summary>
    public enum MatchMethod
    {
        /// <summary>
        /// 素材默认
        /// </summary>
        MaterialDef = 0,

        /// <summary>
        /// 较快
        /// </summary>
        Fast = 1,

        /// <summary>
        /// 较稳定
        /// </summary>
        Stable = 2,
    }

    /// <summary>
    /// Auto is zero, so a default or unset value leaves the choice automatic rather than forcing
    /// yes or no.
    /// </summary>
    public enum UseBoardSide2
    {
        /// <summary>
        /// 自动确定
        /// </summary>
        [Description("自动确定")]
        Auto = 0,

        /// <summary>
        /// 是
        /// </summary>
        [Description("是")]
        Yes = 1,

        /// <summary>
        /// 否
        /// </summary>
        [Description("否")]
        No = 2,
    }
}
