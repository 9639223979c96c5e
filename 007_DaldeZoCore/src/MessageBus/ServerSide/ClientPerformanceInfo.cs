/*
 * Holds the latest performance figures a node reported, under a fixed name, and formats memory use
 * for display; Update overwrites every figure with the values from a NodePerformanceNotice.
 */
using DaldeZo.Common.Monitor;
using DaldeZo.Network.MessageBus.Messages;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    public class ClientPerformanceInfo : IPerformanceMonitor
    {
        public ClientPerformanceInfo(string name)
        {
            Name = name;
        }

        internal void Update(NodePerformanceNotice msg)
        {
            DiskValue = msg.DiskValue;
            TotalMemoryMBytes = msg.TotalMemoryMBytes;
            AvailableMemoryMBytes = msg.AvailableMemoryMBytes;
            UsedMemoryMBytes = msg.UsedMemoryMBytes;
            CpuValue = msg.CpuValue;
        }

        public string Name { get; }
        /// <summary>
        /// Used memory here is Total minus Available, not UsedMemoryMBytes, and both values are
        /// divided by 1024 to two decimals; total 16384 with available 4096 gives "12.00 / 16.00".
        /// </summary>
        public string Memory { get => $"{(TotalMemoryMBytes - AvailableMemoryMBytes) / 1024:F2} / {TotalMemoryMBytes / 1024:F2}"; }
        public float DiskValue { get; private set; }
        public float TotalMemoryMBytes { get; private set; }
        public float AvailableMemoryMBytes { get; private set; }
        public float UsedMemoryMBytes { get; private set; }
        public float CpuValue { get; private set; }
    }
}
