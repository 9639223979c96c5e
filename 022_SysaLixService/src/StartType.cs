namespace SysaLix.Service
{
    /// <summary>
    /// Auto is 0, so default(StartType) is Auto.
    /// </summary>
    public enum StartType
    {
        Auto, //自动
        Manual,//手动
        Disable,//禁用

        // Names other parts use for the types above.
        Automatic = Auto,
        Disabled = Disable,
    }
}
