// Namespaces CentralProxyService.cs and CentralProxyServiceConfig.cs import without using a type
// of them; no library declares them.
namespace UtilityCaller
{
}

namespace SysaLix.Service.UI.PropertyGrid
{
}
