/*
 * Status reply carrying an integer machine status and an AlarmInfo array, which is null in a
 * default instance.
 */
using ProtoBuf;

namespace DaldeZo.Network.Machine
{
    [ProtoContract]
    public struct MachineStatusData
    {
        [ProtoMember(1)]
        public int MachineStatus { get; set; }

        [ProtoMember(2)]
        public AlarmInfo[] Alarms { get; set; }
    }
}
