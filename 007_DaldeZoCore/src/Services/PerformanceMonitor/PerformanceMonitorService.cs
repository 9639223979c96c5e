using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic.Devices;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Core.Services.PerformanceMonitor
{
    /// <summary>
    /// Reads the machine's load once a second while it runs: processor time of all cores in percent,
    /// physical memory in MB, and how full the program's disk is in percent. The values stay 0 until
    /// the service has started.
    /// </summary>
    public sealed class PerformanceMonitorService : ServiceComponentBase, IConfigurable, IPerformanceMonitorService
    {
        private const float MBytes = 1024f * 1024f;

        public ContainerItem ContainerItem { get; }

        public PerformanceMonitorConfig Config { get; } = new PerformanceMonitorConfig();

        public PerformanceMonitorService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = new RoleDependent[0];
            RoleInterfaces = new[] { typeof(IPerformanceMonitorService) };
        }

        public float DiskValue { get; private set; }

        public float TotalMemoryMBytes { get; private set; }

        public float AvailableMemoryMBytes { get; private set; }

        public float UsedMemoryMBytes { get; private set; }

        public float CpuValue { get; private set; }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            using (var cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                var computer = new ComputerInfo();
                var disk = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory));
                // A rate counter's first reading is 0; each later one covers the time since the last.
                cpu.NextValue();
                Read(computer, disk);
                context.ReportStatus(ServiceState.Running);
                while (!cancellationToken.WaitHandle.WaitOne(1000))
                {
                    CpuValue = cpu.NextValue();
                    Read(computer, disk);
                }
            }
            return ActionResult.OK;
        }

        private void Read(ComputerInfo computer, DriveInfo disk)
        {
            var total = computer.TotalPhysicalMemory / MBytes;
            var available = computer.AvailablePhysicalMemory / MBytes;
            TotalMemoryMBytes = total;
            AvailableMemoryMBytes = available;
            UsedMemoryMBytes = total - available;
            DiskValue = 100f * (disk.TotalSize - disk.TotalFreeSpace) / disk.TotalSize;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;
    }
}
