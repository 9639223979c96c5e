namespace DaldeZo.Common.Monitor
{
    /// <summary>
    /// 节点性能: the last load a node reported; memory in megabytes.
    /// </summary>
    public interface IPerformanceMonitor
    {
        string Name { get; }
        /// <summary>
        /// Used and total memory as text.
        /// </summary>
        string Memory { get; }
        float DiskValue { get; }
        float TotalMemoryMBytes { get; }
        float AvailableMemoryMBytes { get; }
        float UsedMemoryMBytes { get; }
        float CpuValue { get; }
    }
}
