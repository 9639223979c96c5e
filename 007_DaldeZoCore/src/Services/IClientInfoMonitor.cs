/*
 * Disposable holder of a bindable list of per-client performance data.
 */
using DaldeZo.Core.MessageBus.ServerSide;
using System;
using System.ComponentModel;

namespace DaldeZo.Core.Services
{
    public interface IClientInfoMonitor : IDisposable
    {
        BindingList<ClientPerformanceInfo> ClientInfoList { get; }
    }
}
