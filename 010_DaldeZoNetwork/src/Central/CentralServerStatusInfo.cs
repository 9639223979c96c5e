using ProtoBuf;

namespace DaldeZo.Network.Central
{
    /// <summary>
    /// The central server's answer to CentralServerCommandType.CheckServerReady (registered under
    /// tag 14).
    /// </summary>
    [ProtoContract]
    public struct CentralServerStatusInfo
    {
        [ProtoMember(1)]
        public bool IsReady { get; set; }
    }
}
