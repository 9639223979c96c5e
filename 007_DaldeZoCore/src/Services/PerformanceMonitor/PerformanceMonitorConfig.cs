/*
 * Configuration type for the performance monitor service; it adds no settings to ConfigDataBase.
 */
using SysaLix.Service;

namespace DaldeZo.Core.Services.PerformanceMonitor
{
    public class PerformanceMonitorConfig:ConfigDataBase
    {
    }
}
