/*
 * A provider describes itself and creates a service component instance for a given container item.
 */
using SysaLix.Common;
using System;

namespace SysaLix.Service
{
    public interface IServiceProvider
    {
        ServiceProviderInfo ProviderInfo { get; }
        IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem);
    }
}
