/*
 * Firewall rule enums; Tcp and Udp carry their IP protocol numbers, and inbound is 1.
 */
namespace DaldeZo.Core.Services.Firewall
{
    internal enum PortProtocol
    {
        Tcp = 6,
        Udp = 17,
        Any = 256,
    }

    internal enum RuleAction { Block, Allow }
    internal enum RuleDirection { In = 1, Out }

}
