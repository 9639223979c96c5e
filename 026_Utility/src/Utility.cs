/*
 * Declares two setting enums: one picks an image rotation, one chooses whether board side comes
 * from material data.
 */
namespace Utility
{
    public enum SpecifiedRotation
    {
        /// <summary>
        /// Auto is first, so it is the enum's default value zero.
        /// </summary>
        Auto,
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public enum UseBoardSide
    {
        [System.ComponentModel.Description("由资料定义")]
        MaterialDefined,
        [System.ComponentModel.Description("是")]
        Enabled,
        [System.ComponentModel.Description("否")]
        Disabled
    }
}
