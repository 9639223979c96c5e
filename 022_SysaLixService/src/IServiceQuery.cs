/*
 * Finds container items by role interface type, or a single item by service id.
 */
using SysaLix.Common;
using System;

namespace SysaLix.Service
{
    public interface IServiceQuery
    {
        ContainerItem[] QueryService(Type roleInterface);
        IActionResult<ContainerItem> GetService(string serviceId);
    }
}
