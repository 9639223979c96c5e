/*
 * Returns the object storage for a service id and removes that storage by id.
 */
using SysaLix.Service.Storage;
using SysaLix.Common;
namespace SysaLix.Service
{
    public interface IServiceDataStorage
    {
        IObjectStorage GetStorage(string serviceId);
        IActionResult Remove(string serviceId);
    }
}
