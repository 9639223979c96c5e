/*
 * Holds the address of the central API server, read when connecting.
 */
using SysaLix.Service;
using SysaLix.Service.UI.PropertyGrid;

namespace DaldeZo.Reviewer.Services.CentralProxy
{
    public class CentralProxyServiceConfig : ConfigDataBase
    {
        public string ServerUri { get; set; } = "net.tcp://203.0.113.4:5001/Server";

    }
}
