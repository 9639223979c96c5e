/*
 * Starts DaldeZo.Core services through the service host with HostedService and checks their
 * effects on the machine. The performance monitor is checked against /proc/meminfo and against a
 * load on every core. The time sync service is checked against an NTP responder on loopback port
 * 123, and the time it sets is read back through StandIn_GetRecordedSystemTime. HostedService
 * builds a host over a fresh temporary directory, creates the one service by provider id and
 * queues every message it reports. Tests can then wait for a given message and for the work to
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Core.Services;
using DaldeZo.Core.Services.AiFilter;
using DaldeZo.Core.Services.PerformanceMonitor;
using DaldeZo.Core.Services.TimeSync;
using SysaLix.Imaging;
using SysaLix.Service;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Creates one of DaldeZo.Core's services through the service host, as a program does, and keeps
    /// the messages it reports.
    /// </summary>
    internal sealed class HostedService
    {
        /// <summary>
        /// The only item in the host's container. Tests start, stop and read status through it.
        /// </summary>
        public readonly ContainerItem Item;
        /// <summary>
        /// A concurrent queue, because the service reports from its own thread while the test
        /// thread reads.
        /// </summary>
        public readonly ConcurrentQueue<LogMessage> Messages = new ConcurrentQueue<LogMessage>();

        public HostedService(string providerId)
        {
            var dir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
            var manager = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) => assembly == typeof(PerformanceMonitorService).Assembly))
                .UseLocalMetaStorage(Path.Combine(dir, "Services"))
                .UseLocalDataStorage(Path.Combine(dir, "Data"))
                .Build();
            // The provider id is also used as the service's name.
            var created = manager.CreateService(providerId, providerId, "");
            Assert.True(created.Success, created.Message);
            Item = manager.Container.Items.Single();
            // Subscribes after creation, so only messages reported from here on are kept.
            Item.Message += (s, e) => Messages.Enqueue(e.Message);
        }

        /// <summary>
        /// Polls until a message with exactly this content arrives or the timeout passes.
        /// </summary>
        public bool Reported(string content, int timeout) =>
            SpinWait.SpinUntil(() => Messages.Any(m => m.Content == content), timeout);

        /// <summary>
        /// Waits until the service's work has ended (Stop succeeds at once then), so that no part
        /// of the host is still winding down when the test ends.
        /// </summary>
        public bool Ended(int timeout) => SpinWait.SpinUntil(() => Item.Stop().Success, timeout);
    }

    public class PerformanceMonitorTests
    {
        [Fact]
        public void Started_through_the_host_it_reports_the_machines_load()
        {
            var service = new HostedService("性能监视器");
            var monitor = (IPerformanceMonitorService)service.Item.ServiceInstance;
            Assert.True(service.Item.Start().Success);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => service.Item.Status == ServiceState.Running, 5000));
                // Takes the MemTotal line, splits it on spaces and drops the empty parts. The
                // second part is the size in kB, for example 16318012, which is about 15935.6 MB.
                var memTotalKb = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ').Where(p => p.Length > 0).ElementAt(1);
                // Allows 1% either side of the kernel's figure.
                Assert.InRange(monitor.TotalMemoryMBytes, float.Parse(memTotalKb) / 1024 * 0.99f, float.Parse(memTotalKb) / 1024 * 1.01f);
                Assert.InRange(monitor.AvailableMemoryMBytes, 1, monitor.TotalMemoryMBytes);
                // Read apart from the service's thread, which renews all three each second.
                Assert.True(SpinWait.SpinUntil(() => Math.Abs(monitor.TotalMemoryMBytes - monitor.AvailableMemoryMBytes - monitor.UsedMemoryMBytes) < 0.05f, 3000));
                Assert.InRange(monitor.DiskValue, 0.01f, 100);

                // Every core busy: the next readings show processor time.
                using (var cts = new CancellationTokenSource())
                {
                    // One busy-spinning thread per processor.
                    var burners = Enumerable.Range(0, Environment.ProcessorCount)
                        .Select(_ => new Thread(() => { while (!cts.IsCancellationRequested) { } })).ToArray();
                    foreach (var burner in burners) burner.Start();
                    // The result is kept, and the threads are stopped and joined before asserting,
                    // so a failure does not leave threads spinning.
                    var busy = SpinWait.SpinUntil(() => monitor.CpuValue > 10, 6000);
                    cts.Cancel();
                    foreach (var burner in burners) burner.Join();
                    Assert.True(busy, $"CPU {monitor.CpuValue}");
                }
                Assert.InRange(monitor.CpuValue, 0, 100);
            }
            finally
            {
                service.Item.Stop();
            }
        }
    }

    public class TimeSyncTests
    {
        private struct SystemTime
        {
            /// <summary>
            /// Eight 16-bit fields in the order of the Win32 SYSTEMTIME structure, laid out
            /// sequentially by default for a struct.
            /// </summary>
            public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Millisecond;
        }

        // The kernel32 stand-in (stubs/native/kernel32.c, where DaldeZo.Core.dll.config sends
        // SetSystemTime) keeps the time it was given.
        [DllImport("libkernel32.so")]
        private static extern int StandIn_GetRecordedSystemTime(out SystemTime time);

        private static HostedService TimeSync()
        {
            var service = new HostedService("系统时间同步服务");
            var config = ((TimeSyncService)service.Item.ServiceInstance).Config;
            // Points the service at loopback, where the test answers on port 123.
            config.NtpServer = "127.0.0.1";
            config.IntervalMinutes = 0;
            return service;
        }

        [Fact]
        public void Sets_the_time_an_ntp_server_on_this_machine_gives()
        {
            DateTime serverTime;
            // The returned count goes up by one each time a time is set. Comparing it before and
            // after shows whether a set happened.
            var before = StandIn_GetRecordedSystemTime(out _);
            HostedService service;
            // The socket is bound before the service starts, so the service's request is not lost.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                service = TimeSync();
                Assert.True(service.Item.Start().Success);

                // The responder answers the service's request with the server's transmit time.
                udp.Client.ReceiveTimeout = 5000;
                var client = new IPEndPoint(IPAddress.Any, 0);
                // Waits up to the 5-second receive timeout and records the sender's endpoint for
                // the reply.
                var request = udp.Receive(ref client);
                Assert.Equal(0x1B, request[0]); // version 3, client
                var reply = new byte[48];
                reply[0] = 0x1C; // version 3, server
                // The server runs one hour and seven minutes ahead, so the expected offset is
                // -4,020,000 ms.
                serverTime = DateTime.UtcNow.AddHours(1).AddMinutes(7);
                // NTP timestamps count from 1 January 1900 UTC.
                var ms = (ulong)(serverTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                var seconds = BitConverter.GetBytes((uint)(ms / 1000));
                // Scales the millisecond remainder to a 32-bit binary fraction. For example, 500
                // ms becomes 500 * 2^32 / 1000 = 0x80000000.
                var fraction = BitConverter.GetBytes((uint)((ms % 1000) * 0x100000000UL / 1000));
                // NTP fields are big-endian, while BitConverter gives little-endian bytes on a
                // little-endian machine, so both arrays are reversed.
                Array.Reverse(seconds);
                Array.Reverse(fraction);
                // The transmit timestamp takes bytes 40 to 47 of the 48-byte packet.
                seconds.CopyTo(reply, 40);
                fraction.CopyTo(reply, 44);
                udp.Send(reply, reply.Length, client);

                Assert.True(service.Reported("时间同步完成", 10000));
                // Waiting for the work to end keeps the host from winding down after the test has
                // finished.
                Assert.True(service.Ended(5000));
            }

            // The offset (this machine minus the server) is reported, the server's time is set.
            var offset = service.Messages.Single(m => m.Content.EndsWith(" ms")).Content;
            // The reported figure is the number before the first space, expected within 5 seconds
            // of -4,020,000 ms.
            Assert.InRange(double.Parse(offset.Split(' ')[0]), -4_020_000 - 5000, -4_020_000 + 5000);
            // Exactly one set happened during the test.
            Assert.Equal(before + 1, StandIn_GetRecordedSystemTime(out var set));
            var given = new DateTime(set.Year, set.Month, set.Day, set.Hour, set.Minute, set.Second, set.Millisecond, DateTimeKind.Utc);
            // The set time must be within 5 ms of the server's time, which allows for millisecond
            // truncation on both sides.
            Assert.InRange((given - serverTime).Duration().TotalMilliseconds, 0, 5);
        }

        [Fact]
        public void Without_an_ntp_server_it_reports_the_failure_and_sets_nothing()
        {
            // Nothing listens on loopback port 123 here, so the request goes unanswered.
            var before = StandIn_GetRecordedSystemTime(out _);
            var service = TimeSync();
            Assert.True(service.Item.Start().Success);
            Assert.True(service.Reported("时间同步失败->无法与NTP服务器通讯", 10000));
            Assert.True(service.Ended(5000));
            // The recorded count is unchanged, so no time was set.
            Assert.Equal(before, StandIn_GetRecordedSystemTime(out _));
        }
    }
}
