/*
 * Protobuf-net request payload naming which central-server operation to run, sent inside
 * Request<CentralServerCommand> under number 11.
 */
using ProtoBuf;

namespace DaldeZo.Network.Central
{
    [ProtoContract]
    public struct CentralServerCommand
    {
        /// <summary>
        /// Sets GetLotInfo, the enum's zero value, so this constructor and
        /// default(CentralServerCommand) give the same command.
        /// </summary>
        public CentralServerCommand()
        {
            CommandType = CentralServerCommandType.GetLotInfo;
        }

        public CentralServerCommand(CentralServerCommandType commandType)
        {
            CommandType = commandType;
        }

        [ProtoMember(1)]
        public CentralServerCommandType CommandType { get; set; }
    }
}
