/*
 * Service role that holds the alarms to display, takes alarm updates per source and exposes an
 * event for suppressed alarms.
 */
using System;
using SysaLix.Service;

namespace DaldeZo.Core
{
    public interface IAlarmService : IRoleInterface
    {
        IAlarmInfo[] AlarmDisplay { get; }

        void Update(string source, IAlarmInfo[] alarmInfo);

        event EventHandler<IAlarmInfo> OnSuppressAlarmInfo;
    }
}
