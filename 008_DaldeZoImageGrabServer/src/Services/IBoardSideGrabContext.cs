/*
 * Adds the grab's frame index, status, height, finish time and settings to the board description.
 * It also declares the calls that feed a grab: StartAdd, then AddImages for each row of strips,
 * then Finish with the line count.
 */
using DaldeZo.Common;
using DaldeZo.ImageGrabServer.Services.ImageGrab;
using SysaLix.Common;
using SysaLix.Imaging;
using System;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 板面采集上下文：一块板的条带图像切块保存到它的文件夹
    /// </summary>
    interface IBoardSideGrabContext : IBoardInfo
    {
        long FrameIndex { get; }

        GrabStatus GrabStatus { get; }

        int Height { get; }

        DateTime FinishedTime { get; }

        GrabContextSettings Settings { get; }

        void StartAdd();

        void AddImages(IBitmapData[] images);

        ActionResultValue Finish(Action<GrabContext> finished, int lines, bool isCanceled);

        bool IsThumbnailReady();
    }
}
