/*
 * Channel lifecycle states. The first six match CommunicationState by value, and None means there
 * is no channel.
 */
namespace DaldeZo.Network.WCF
{
    public enum ChannelState
    {
        Created,
        Opening,
        Opened,
        Closing,
        Closed,
        Faulted,
        None
    };
}
