/*
 * Groups the service container, provider registry, data storage and meta storage behind one
 * object. It offers an automatic start call and raises error and log events.
 */
using SysaLix.Common;
using System;

namespace SysaLix.Service
{
    public interface IServiceManager
    {
        IServiceContainer Container { get; }
        IServiceRegistry Registry { get; }
        IServiceDataStorage DataStorage { get; }
        IServiceMetaStorage MetaStorage { get; }
        IActionResult AutoStart();
        event EventHandler<IActionResult> Error;
        event EventHandler<LogMessage> Message;
    }
}
