/*
 * Registers the board manager under the provider name "BoardManagerService" and builds a new
 * service for the given container item on each CreateInstance call.
 */
using SysaLix.Common;
using SysaLix.Service;
using System.Runtime.CompilerServices;

namespace DaldeZo.Reviewer.Services.BoardManager
{
	[ServiceProvider("BoardManagerService")]
	[ProviderVersion("1.0.0.0")]
	public class BoardManagerServiceProvider : ServiceProvider
	{
		public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
		{
			return new ActionResult<IServiceComponent>(new BoardManagerService(containerItem));
		}
	}
}
