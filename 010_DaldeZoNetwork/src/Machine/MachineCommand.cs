/*
 * Request payload choosing a machine operation, sent inside Request<MachineCommand> under number
 * 9.
 */
using ProtoBuf;

namespace DaldeZo.Network.Machine
{
    [ProtoContract]
    public struct MachineCommand
    {
        /// <summary>
        /// PeekBoard is the enum's zero value, matching default(MachineCommand).
        /// </summary>
        public MachineCommand()
        {
            CommandType = MachineCommandType.PeekBoard;
        }

        public MachineCommand(MachineCommandType commandType)
        {
            CommandType = commandType;
        }

        [ProtoMember(1)]
        public MachineCommandType CommandType { get; set; }
    }
}
