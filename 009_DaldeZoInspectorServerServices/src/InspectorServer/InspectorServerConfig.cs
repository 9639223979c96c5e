/*
 * Settings for the distributed inspection service: the net.tcp listening address, thread counts
 * for inspection, image reading and result output, a block queue buffer size, and a CUDA switch.
 */
using System.ComponentModel;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    public class InspectorServerConfig : ConfigDataBase
    {
        [DisplayName("Uri")]
        public string Uri { get; set; } = "net.tcp://0.0.0.0:6002/InspectorServer";

        [DisplayName("Block检测并发数")]
        public int? ProcessCenterThreads { get; set; } = 32;

        [DisplayName("Block队列缓冲数")]
        public int? MaxQueueLength { get; set; }

        [DisplayName("图像读取线程数")]
        public int? PopImageThreads { get; set; }

        [DisplayName("结果输出线程数")]
        public int? PopResultThreads { get; set; }

        public bool UseCUDA { get; set; }
    }
}
