namespace DaldeZo.Common.Protocols.C2S
{
    /// <summary>
    /// 板面状态 in the central server's board list.
    /// </summary>
    public enum BoardSideStatus
    {
        None,
        Waiting,
        Inspecting,
        Finished,
        Error,
        Canceled,
    }
}
