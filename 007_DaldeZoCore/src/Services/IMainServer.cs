/*
 * Main server role with a single KeepAlive call.
 */
using SysaLix.Service;
using DaldeZo.Core.MessageBus.ServerSide;

namespace DaldeZo.Core.Services
{
    public interface IMainServer:IRoleInterface
    {
        void KeepAlive();
    }
}
