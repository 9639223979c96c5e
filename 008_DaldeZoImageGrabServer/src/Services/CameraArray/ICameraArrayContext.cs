/*
 * Describes one board in progress on the camera array, and the event payload that carries one row
 * of strips, one image per camera, together with the context of the board they belong to.
 */
using System;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    /// <summary>
    /// 一块板的相机阵列上下文
    /// </summary>
    internal interface ICameraArrayContext : IDisposable
    {
        int FrameIndex { get; }
        LargeFrame[] LargeFrames { get; }
        int Lines { get; }
        bool IsFinished { get; }
        bool IsCanceled { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        long TriggerEndFrameIndex { get; }
        bool IsTriggerEnd { get; }
    }

    /// <summary>
    /// 一行条带
    /// </summary>
    internal sealed class CameraArrayStrips : EventArgs
    {
        public CameraArrayStrips(ICameraArrayContext context, SysaLix.Imaging.IBitmapData[] images)
        {
            Context = context;
            // The array reference is stored as passed, so sender and receiver share the same array
            // object.
            Images = images;
        }

        public ICameraArrayContext Context { get; }

        public SysaLix.Imaging.IBitmapData[] Images { get; }
    }
}
