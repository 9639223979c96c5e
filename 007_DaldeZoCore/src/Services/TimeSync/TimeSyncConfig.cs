/*
 * Settings for the time sync service, grouped by Category for display: an on/off switch, the
 * repeat interval in minutes and the NTP server host or address.
 */
using System.ComponentModel;
using SysaLix.Service;
using SysaLix.Service.Design;

namespace DaldeZo.Core.Services.TimeSync
{
    public class TimeSyncConfig : ConfigDataBase
    {
        [Category("1 通用参数")]
        public bool Enabled { get; set; } = true;
        [Category("1 通用参数")]
        public int IntervalMinutes { get; set; } = 10;

        [Category("2 NTP服务器")]
        public string NtpServer { get; set; } = "203.0.113.4";

    }
}
