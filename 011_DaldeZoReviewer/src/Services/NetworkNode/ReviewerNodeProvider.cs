/*
 * Registers the reviewer node service. Each CreateInstance call wraps a new ReviewerNode bound to
 * the given container item.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.NetworkNode
{
    [ServiceProvider("在线确认节点服务")]
    [ProviderVersion("1.0.0.0")]
    class ReviewerNodeProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new ReviewerNode(containerItem));
        }
    }
}
