/*
 * Keeps the machine clock in line with an NTP server. DoWork syncs once, and if IntervalMinutes is
 * at least 1 it starts a timer that repeats the sync while DoWork itself polls the cancellation
 * token once a second. Each sync sends one SNTP request over UDP, turns the reply's transmit
 * timestamp into a DateTime and, when the local clock differs by 100 ms or more, sets the system
 * time through Win32 SetSystemTime. DoWork stores its context in a field that the timer callback
 * reuses for messages; the timer is started only after that field is set.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.Runtime;

namespace DaldeZo.Core.Services.TimeSync
{
    public sealed class TimeSyncService : ServiceComponentBase, IConfigurable, IRoleInterface
    {
        private ServiceContext _context = null;

        public ContainerItem ContainerItem { get; }
        public TimeSyncConfig Config { get; } = new TimeSyncConfig();

        public TimeSyncService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            // The service declares no dependencies and no role interfaces.
            DependencyInterface = new RoleDependent[0];
            RoleInterfaces = Array.Empty<Type>();
        }

        /// <summary>
        /// Field order and ushort sizes follow the Win32 SYSTEMTIME layout that SetSystemTime reads
        /// by reference; DayOfWeek is left at 0 when filled.
        /// </summary>
        private struct SystemTime
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Millisecond;
        }

        /// <summary>
        /// SetSystemTime takes UTC; with SetLastError the Win32 error code is available from
        /// Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool Win32SetSystemTime(ref SystemTime sysTime);

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;

            // 实现时间同步
            var syncResult = SyncNtpServer();
            // A failed first sync ends DoWork with that fault, so periodic sync never starts.
            if (!syncResult.Success)
            {
                _context.OutputMessage("时间同步失败->" + syncResult.Message, MessageLevel.Error);
                return syncResult;
            }

            _context.OutputMessage("时间同步完成", MessageLevel.Info);

            var interval = TimeSpan.FromMinutes(Config.IntervalMinutes);

            // An interval of 0 or below returns right after the first sync with no timer; 10
            // minutes gives a timer interval of 600000 ms.
            if (Config.IntervalMinutes < 1) return ActionResult.OK;

            _context.OutputMessage($"启用定时同步|间隔{Config.IntervalMinutes}分钟", MessageLevel.Info);

            // The timer is disposed when DoWork returns, which stops further elapsed events.
            using var timer = new System.Timers.Timer();
            timer.Interval = interval.TotalMilliseconds;
            timer.Elapsed += TimerOnElapsed;
            timer.Start();

            // Running is reported only when periodic sync is in use.
            context.ReportStatus(ServiceState.Running);
            // Cancellation is noticed within about a second.
            while (!cancellationToken.IsCancellationRequested)
            {
                System.Threading.Thread.Sleep(1000);
            }

            timer.Elapsed -= TimerOnElapsed;
            return ActionResult.OK;
        }

        /// <summary>
        /// Raised on a thread-pool thread on every interval; a failure is logged and the next tick
        /// simply tries again.
        /// </summary>
        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _context.OutputMessage($"开始同步", MessageLevel.Debug);

            var result = SyncNtpServer();
            if (!result.Success)
            {
                _context.OutputMessage("时间同步失败->" + result.Message, MessageLevel.Error);
                return;
            }

            _context.OutputMessage("时间同步完成", MessageLevel.Debug);
        }

        private ActionResultValue SyncNtpServer()
        {
            // An empty or whitespace server fails with code -1 before any network work.
            if (string.IsNullOrWhiteSpace(Config.NtpServer))
            {
                return ActionResultValue.CreateFault(-1, "未配置NtpServer");
            }

            // Local time is sampled before the query, so the query's round-trip time is part of
            // the measured difference.
            var systemTimeUtc = DateTime.UtcNow;

            var queryResult = TryGetNetworkTime(Config.NtpServer, out var networkTimeUtc);
            if (!queryResult.Success) return queryResult;

            // TryGetNetworkTime returns local time, so it is converted back to UTC for both the
            // comparison and SetSystemTime.
            networkTimeUtc = networkTimeUtc.ToUniversalTime();
            var timeDelta = systemTimeUtc - networkTimeUtc;

            // Small drift in either direction is ignored: a clock 80 ms ahead or behind is left
            // alone, one 150 ms off is set.
            if (timeDelta.Duration().TotalMilliseconds < 100)
            {
                return ActionResultValue.OK;
            }

            _context.OutputMessage($@"{timeDelta.TotalMilliseconds:F1} ms", MessageLevel.Debug);
            // 设置系统时间
            SystemTime systemTime = new SystemTime()
            {
                Year = (ushort)networkTimeUtc.Year,
                Month = (ushort)networkTimeUtc.Month,
                Day = (ushort)networkTimeUtc.Day,
                Hour = (ushort)networkTimeUtc.Hour,
                Minute = (ushort)networkTimeUtc.Minute,
                Second = (ushort)networkTimeUtc.Second,
                Millisecond = (ushort)networkTimeUtc.Millisecond
            };

            if (!Win32SetSystemTime(ref systemTime))
            {
                return ActionResultValue.CreateFault(-3, "设置系统时间失败");
            }

            return ActionResultValue.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        private static ActionResultValue TryGetNetworkTime(string ntpServer, out DateTime localTime)
        {
            localTime = default;
            // 客户端请求数据
            byte[] ntpData = new byte[48];
            // The same 48-byte buffer is sent as the request and then overwritten by the reply.
            ntpData[0] = 0x1B; // LI = 0, VN = 3, Mode = 3 (客户端)

            // 服务器地址
            IPAddress? addr = null;
            // A literal IP address is used directly; otherwise the name is resolved through DNS,
            // and both a DNS error and an empty address list give fault -1.
            if (!IPAddress.TryParse(ntpServer, out addr))
            {
                try
                {
                    var addresses = Dns.GetHostEntry(ntpServer).AddressList;
                    // Takes the first resolved address; the socket is created for its address
                    // family.
                    if (addresses.Length != 0) addr = addresses[0];
                }
                catch
                {
                    return ActionResultValue.CreateFault(-1, "不能解析服务器地址");
                }
            }

            if (addr == null) return ActionResultValue.CreateFault(-1, "不能解析服务器地址");

            IPEndPoint endpoint = new IPEndPoint(addr, 123);

            // 创建 UDP Socket 并发送 NTP 请求
            try
            {
                using (Socket socket = new Socket(addr.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(endpoint);
                    // The timeout is in place before Receive, so a silent server ends in an
                    // exception after 3 seconds and fault -2, the same code as any send or connect
                    // error.
                    socket.ReceiveTimeout = 3000;
                    socket.Send(ntpData);

                    // 接收服务器返回的数据
                    socket.Receive(ntpData);
                    socket.Close();
                }
            }
            catch
            {
                return ActionResultValue.CreateFault(-2, "无法与NTP服务器通讯");
            }

            // 解析时间
            ulong intPart = BitConverter.ToUInt32(ntpData, 40);
            ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

            // 大端序 -> 小端序
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // 转换为 UTC 毫秒数
            ulong milliseconds = intPart * 1000ul + (fractPart * 1000ul) / 0x100000000ul;

            // NTP 的时间从 1900-01-01 开始，需要调整
            DateTime networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                .AddMilliseconds((long)milliseconds);
            // 转换为本地时间
            localTime = networkDateTime.ToLocalTime();

            return ActionResultValue.OK;
        }

        /// <summary>
        /// Reverses the four bytes of the low 32 bits, e.g. 0x11223344 becomes 0x44332211; higher
        /// bits of the argument are ignored.
        /// </summary>
        static uint SwapEndianness(ulong x) => (uint)(((x & 0x000000FF) << 24) +
                                                      ((x & 0x0000FF00) << 8) +
                                                      ((x & 0x00FF0000) >> 8) +
                                                      ((x & 0xFF000000) >> 24));
    }
}
