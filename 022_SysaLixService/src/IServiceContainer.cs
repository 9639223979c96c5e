/*
 * Holds service container items and answers service queries through IServiceQuery. Items are
 * created from a provider id, with the service id either passed by the caller or chosen by the
 * implementation. They are removed by service id and each gets an object storage. The container
 * can also be restored, and install, uninstall and message events report changes.
 */
using SysaLix.Common;
using SysaLix.Service.Storage;
using System;
using System.Collections.Generic;

namespace SysaLix.Service
{
    public interface IServiceContainer: IServiceQuery
    {
        IReadOnlyCollection<ContainerItem> Items { get; }
        IServiceMetaStorage MetaStorage { get; }
        IServiceRegistry Registry { get; }
        IActionResult<ContainerItem> CreateService(string providerId, string name, string remark);
        IActionResult<ContainerItem> CreateService(string providerId, string id, string name, string remark);
        IActionResult Remove(string serviceId);
        IObjectStorage GetObjectStorage(ContainerItem containerItem);
        IActionResult Restore();
        event EventHandler<ContainerItem> ServiceUninstall;
        event EventHandler<ContainerItem> ServiceInstall;
        event EventHandler<MessageEventArgs> Message;
    }
}
