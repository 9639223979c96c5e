/*
 * Lets an object expose its configuration data and apply it, reporting an action result.
 */
using SysaLix.Common;

namespace SysaLix.Service
{
    public interface IConfigurable
    {
        IConfigData GetConfigData();
        IActionResult ApplyConfigData();
    }
}
