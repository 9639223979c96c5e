/*
 * A component that does its work with a service context and a cancellation token.
 */
using SysaLix.Common;
using System.Threading;

namespace SysaLix.Service
{
    public interface IServiceComponent : IComponent
    {
        IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken);
    }
}
