/*
 * Registers under a provider name and creates a new InspectorNode bound to the given container
 * item each time the host asks for an instance.
 */
using DaldeZo.InspectorServer.Properties;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.NetworkNode
{
    /// <summary>
    /// 检测服务器的供应商
    /// </summary>
    [ServiceProvider("运算分析节点服务")]
    [ProviderVersion("1.0.0.0")]
    class InspectorNodeProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new InspectorNode(containerItem));
        }
    }
}
