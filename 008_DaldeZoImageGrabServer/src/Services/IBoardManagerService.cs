/*
 * Service role whose only member exposes a BoardContextManager to callers.
 */
using DaldeZo.ImageGrabServer.Services.BoardManager;

using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 板卡管理服务接口
    /// </summary>
    interface IBoardManagerService : IRoleInterface
    {
        BoardContextManager ContextManager { get; }
    }
}
