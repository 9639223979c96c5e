namespace DaldeZo.Network.MessageBus.Commands
{
    /// <summary>
    /// This enum is not registered for serialization on its own. Keep the order if it is embedded
    /// elsewhere.
    /// </summary>
    public enum ImageGrabCommand
    {
        /// <summary>
        ///     单次采集
        /// </summary>
        SingleGrab,

        /// <summary>
        ///     连续采集
        /// </summary>
        ContinuesGrab,

        /// <summary>
        ///     旁路
        /// </summary>
        Bypass,
    }
}
