/*
 * Stores service metadata by service id. It can enumerate all entries, look one up, and add,
 * update or remove one, reporting results as action results.
 */
using SysaLix.Common;
using System.Collections.Generic;

namespace SysaLix.Service
{
    public interface IServiceMetaStorage
    {
        IEnumerable<ServiceMeta> Enumerate();
        IActionResult<ServiceMeta> GetServiceMeta(string serviceId);
        IActionResult Add(ServiceMetaData info);
        IActionResult Remove(string serviceId);
        IActionResult Update(ServiceMetaData info);
    }
}
