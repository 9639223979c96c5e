namespace SysaLix.Service
{
    /// <summary>
    /// Stopped is 0, so an uninitialised state reads as Stopped.
    /// </summary>
    public enum ServiceState
    {
        Stopped,
        StartPending,
        Running,
        StopPending,
        Error,
    }
}
