/*
 * AlarmInfo is a settable IAlarmInfo that also carries a timestamp and a duration.
 * MachineStatusData pairs a machine status with an array of such alarms.
 */
using System;

namespace DaldeZo.Core.Machine
{
    public class AlarmInfo : IAlarmInfo
    {
        public AlarmInfo()
        {
        }

        public int Level { get; set; }
        public DateTime DateTime { get; set; }
        public long TimeStamp { get; set; }
        public long Duration { get; set; }
        public string Content { get; set; }
    }

    public class MachineStatusData
    {
        public MachineStatus MachineStatus { get; set; }
        public AlarmInfo[] Alarms { get; set; }

        public MachineStatusData()
        {
        }
    }
}
