/*
 * Configuration data that can be loaded from, and saved to, an object storage.
 */
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.Storage;

namespace SysaLix.Service
{
    public interface IConfigData
    {
        IActionResult Load(IObjectStorage storage);
        IActionResult Save(IObjectStorage storage);
    }
}
