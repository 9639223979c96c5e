/*
 * Service role for one line-scan camera. Start applies a configuration, FetchFrame hands out a
 * frame within a timeout, and Stop ends grabbing. TriggerEndEvent passes a long value to its
 * handlers. Counters report the frames queued in the buffer and the frames lost.
 */
using SysaLix.Common;
using SysaLix.Service;

using System;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 线阵相机
    /// </summary>
    interface ILinearCamera : IRoleInterface
    {
        /// <summary>
        /// 缓冲区中帧队列的数量
        /// </summary>
        int FramesInBufferCount { get; }

        /// <summary>
        /// 丢失的帧数量
        /// </summary>
        long LostFrameCount { get; }

        /// <summary>
        /// 执行Fetch()时取得帧的板卡ID
        /// </summary>
        int BoardIndex { get; }

        /// <summary>
        /// 相机在设备集合中的序号，在整个系统中是唯一索引
        /// </summary>
        int Index { get; }
        bool IsMaster { get; }

        ActionResultValue FetchFrame(out ILinerCameraFrame cameraFrame, int timeout);

        ActionResultValue Start(Configuration configuration);

        ActionResultValue Stop();

        event EventHandler<long> TriggerEndEvent;
    }
}
