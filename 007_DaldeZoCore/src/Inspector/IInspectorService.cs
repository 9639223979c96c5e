using SysaLix.Service;

namespace DaldeZo.Core.Inspector
{
    /// <summary>
    /// The role of the service that hosts an inspection node's IInspectorServer.
    /// </summary>
    public interface IInspectorService : IInspectorServer, IRoleInterface
    {
    }
}
