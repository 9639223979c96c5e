/*
 * Protobuf notice of one node's resource readings: a disk value, a CPU value, and total, available
 * and used memory figures named in megabytes, plus the time they were taken.
 */
using DaldeZo.Network;
using ProtoBuf;
using System;

namespace DaldeZo.Common.MessageBus.Messages
{
    [ProtoContract]
    public class NodePerformanceNotice : IMessage
    {
        [ProtoMember(1)]
        public float DiskValue { get; set; }

        [ProtoMember(2)]
        public float TotalMemoryMBytes { get; set; }

        [ProtoMember(3)]
        public float AvailableMemoryMBytes { get; set; }

        [ProtoMember(4)]
        public float UsedMemoryMBytes { get; set; }

        [ProtoMember(5)]
        public float CpuValue { get; set; }

        [ProtoMember(6)]
        public DateTime DateTime { get; set; }
    }
}
