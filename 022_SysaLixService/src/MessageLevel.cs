namespace SysaLix.Service
{
    /// <summary>
    /// Values ascend from Trace = 0 to Fatal = 4.
    /// </summary>
    public enum MessageLevel
    {
        Trace,
        Info,
        Warning,
        Error,
        Fatal,

        // Names other parts use for the levels above.
        Debug = Trace,
        Normal = Info,
        Important = Info,
        Warn = Warning,
        Fault = Error,
    }
}
