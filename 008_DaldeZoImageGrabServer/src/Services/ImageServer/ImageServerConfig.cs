using System.ComponentModel;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.ImageServer
{
    /// <summary>
    /// 图像服务器配置
    /// </summary>
    public class ImageServerConfig : ConfigDataBase
    {
        /// <summary>
        /// ImageServer服务Uri
        /// </summary>
        [DisplayName("Uri")]
        public string Uri { get; set; } = "net.tcp://127.0.0.1:6000/ImageServer";

        /// <summary>
        /// 单个数据块的通讯超时时间，ms
        /// </summary>
        [DisplayName("CommunicationTimeout (ms)")]
        public int CommunicationTimeout { get; set; } = 10000;

        /// <summary>
        /// 单个连接超时时间，ms
        /// </summary>
        [DisplayName("ConnectTimeout (ms)")]
        public int ConnectTimeout { get; set; } = 10000;
    }
}
