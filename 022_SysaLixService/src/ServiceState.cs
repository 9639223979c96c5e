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

        // Names other parts use for the states above.
        Stop = Stopped,
        Starting = StartPending,
        Started = Running,
        Stopping = StopPending,
        RUN = Running,
        Ready = Running,
        Working = Running,
    }
}
