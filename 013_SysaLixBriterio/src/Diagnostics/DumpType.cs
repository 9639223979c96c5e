namespace SysaLix.Briterio.Diagnostics
{
    /// <summary>
    /// The LocalDumps DumpType values of Windows Error Reporting.
    /// </summary>
    public enum DumpType
    {
        Custom = 0,
        Mini = 1,
        Full = 2,
    }

    /// <summary>
    /// The MINIDUMP_TYPE flags used with <see cref="DumpType.Custom"/>.
    /// </summary>
    [System.Flags]
    public enum CustomDumpFlags
    {
        MiniDumpNormal = 0,
    }
}
