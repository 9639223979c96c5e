/*
 * Holds the editable settings for the reviewer network node, with display labels and defaults of
 * local host and port 5000.
 */
using SysaLix.Service;
using System.ComponentModel;

namespace DaldeZo.Reviewer.Services.NetworkNode
{
    class NodeConfig : ConfigDataBase
    {
        [DisplayName("节点名称")]
        public string ClientName { get; set; } = "在线确认节点";
        [DisplayName("主机")]
        public string Address { get; set; } = "127.0.0.1";
        [DisplayName("端口号")]
        public ushort Port { get; set; } = 5000;

    }
}
