using System.ComponentModel;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    /// <summary>
    /// TriggerEndSignal is 0 and therefore the default for an unset field.
    /// </summary>
    public enum SplitBehavior
    {
        /// <summary>
        /// 触发端接收到相机的Trigger End信号时，操作小分块
        /// </summary>
        [Description("触发结束信号")]
        TriggerEndSignal,

        /// <summary>
        /// 以行数的方式拼接小图：
        /// 每到达固定行数，就发出拼接信号，直到最终图高
        /// </summary>
        [Description("图像底部空白")]
        Lines
    }
}
