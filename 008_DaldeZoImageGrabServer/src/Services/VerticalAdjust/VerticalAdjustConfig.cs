/*
 * Declares the vertical-adjust settings with their defaults: 4 cameras, an image of 15420 by 5000
 * pixels and a line trigger frequency of 10000. The provider creates a VerticalAdjustService for a
 * container item.
 */
using SysaLix.Common;
using SysaLix.Service;
using System.ComponentModel;

namespace DaldeZo.ImageGrabServer.Services.VerticalAdjust
{
    /// <summary>
    /// 垂直校准设置
    /// </summary>
    internal class VerticalAdjustConfig : ConfigDataBase
    {
        [DisplayName("相机数量")]
        public int CameraArrayCount { get; set; } = 4;

        [DisplayName("图像宽度")]
        [Description("单位：像素")]
        public int ImageWidth { get; set; } = 15420;

        [DisplayName("图像高度")]
        [Description("单位：像素")]
        public int ImageHeight { get; set; } = 5000;

        [DisplayName("行触发频率")]
        public int IntegrationTriggerFrequency { get; set; } = 10000;
    }

    [ServiceProvider("垂直校准服务")]
    [ProviderVersion("1.0.0.0")]
    internal class VerticalAdjustProvider : ServiceProvider
    {
        /// <summary>
        /// Creation cannot fail here; the result only wraps the new service.
        /// </summary>
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) =>
            new ActionResult<IServiceComponent>(new VerticalAdjustService(containerItem));
    }
}
