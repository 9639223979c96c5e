/*
 * Flaw filter role that exposes a sample image size and an enabled flag alongside two CanIgnore
 * checks.
 */
using DaldeZo.Common.Dto;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;

namespace DaldeZo.Core.Services
{
    /// <summary>
    /// 缺陷品采样匹配接口，根据机器训练好的模型判断图像是否可以忽略的假点。
    /// </summary>
    public interface IFlawFilter : IRoleInterface
    {
        int SampleImageSize { get; }
        bool Enabled { get; }
        /// <summary>
        /// Judges a FlawItem within its block image. Both overloads return a tag and a reason
        /// through out parameters beside the bool decision.
        /// </summary>
        bool CanIgnore(FlawItem flawItem, IBitmapData blockImage, out string tag, out string reason);

        /// <summary>
        /// 判断指定的图像与点坐标是否缺点(用于人工复判剔除假点)
        /// </summary>
        bool CanIgnore(IBitmapData bitmapData, System.Drawing.Point flawPos, out string tag, out string reason);
    }
}
