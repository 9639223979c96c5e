/*
 * Lets a component show a control panel for a given service context.
 */
using SysaLix.Common;

namespace SysaLix.Service
{
    public interface IControlPanel
    {
        IActionResult ShowControlPanel(ServiceContext context);
    }
}
