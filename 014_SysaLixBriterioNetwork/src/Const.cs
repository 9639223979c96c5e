/*
 * Size limits for one sent fragment and for reassembling received messages.
 */
namespace SysaLix.Briterio.Network;

internal static class Const
{
    public const int MaxPackSize = 200 * 1024;

    public const int ReceiveBufferSize = 32 * 1024 * 1024;
}
