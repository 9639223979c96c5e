/*
 * Role reporting disk, CPU and memory figures, with memory values in megabytes as floats.
 */
using SysaLix.Service;

namespace DaldeZo.Core.Services
{
    public interface IPerformanceMonitorService : IRoleInterface
    {
        float DiskValue { get; }

        float TotalMemoryMBytes { get; }

        float AvailableMemoryMBytes { get; }

        float UsedMemoryMBytes { get; }

        float CpuValue { get; }
    }
}
