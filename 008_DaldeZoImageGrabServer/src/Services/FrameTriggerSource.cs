namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 线扫描图像触发源
    /// </summary>
    public enum FrameTriggerSource
    {
        /// <summary>
        /// 软件触发
        /// </summary>
        Software,

        /// <summary> 
        /// 外部信号触发
        /// </summary>
        External
    }
}
