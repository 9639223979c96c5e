/*
 * Snapshot of a node's disk, memory and CPU figures with the time they were taken, registered as
 * message number 1. All values are floats with no range check here, and the three memory fields
 * are set separately, so nothing here keeps total, available and used consistent with one another.
 */
using ProtoBuf;
using System;
using SysaLix.Briterio.Network;

namespace DaldeZo.Network.MessageBus.Messages
{
    /// <summary>
    ///     节点状态结构体
    /// </summary>
    [ProtoContract]
    public class NodePerformanceNotice : IMessage
    {
        #region Public Properties
        /// <summary>
        ///     硬盘占用值
        /// </summary>
        [ProtoMember(1)] public float DiskValue { get; set; }

        /// <summary>
        ///     可用的最大物理内存(单位：MBytes)
        /// </summary>
        [ProtoMember(2)] public float TotalMemoryMBytes { get; set; }

        /// <summary>
        ///     当前可用的物理内存(单位：MBytes)
        /// </summary>
        [ProtoMember(3)] public float AvailableMemoryMBytes { get; set; }

        /// <summary>
        ///     已已使用的物理内存(单位：MBytes)
        /// </summary>
        [ProtoMember(4)] public float UsedMemoryMBytes { get; set; }

        /// <summary>
        ///     CPU占用值
        /// </summary>
        [ProtoMember(5)] public float CpuValue { get; set; }

        /// <summary>
        /// 数据时间
        /// </summary>
        [ProtoMember(6)]
        public DateTime DateTime { get; set; }

        #endregion

        /// <summary>
        /// Empty constructor; every figure starts at 0 and DateTime at DateTime.MinValue until set.
        /// </summary>
        public NodePerformanceNotice()
        {

        }

    }
}
