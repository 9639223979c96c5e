/*
 * Shared size limits: the largest pack sent and the server-side reassembly buffer.
 */
namespace DaldeZo.Network
{
    internal static class Const
    {
        public const int MaxPackSize = 200 * 1024;
        public const int ReceiveBufferSize = 32 * 1024 * 1024;
    }
}
