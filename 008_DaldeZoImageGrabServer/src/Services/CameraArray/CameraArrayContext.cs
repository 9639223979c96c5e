/*
 * Collects one LargeFrame per camera for a single frame index, along with that frame's start,
 * trigger-end, finish and cancel state. Lines and MasterLargeFrame read the slot chosen by the
 * master camera index, so SetImage must fill that slot first. Dispose releases the stored frames.
 */
using SysaLix.Imaging;
using System;
using SysaLix.Briterio.Utility;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    internal sealed class CameraArrayContext : ICameraArrayContext, IDisposable
    {
        public int FrameIndex { get; }
        public LargeFrame[] LargeFrames { get; }
        /// <summary>
        /// Array slots start null, so this fails if read before SetImage has filled the master
        /// slot.
        /// </summary>
        public int Lines => LargeFrames[_masterCamIndex].Lines;
        public LargeFrame MasterLargeFrame => LargeFrames[_masterCamIndex];
        private readonly int _masterCamIndex;
        public bool IsFinished { get; private set; }
        public bool IsCanceled { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public DateTime FinishTime { get; private set; }
        /// <summary>
        /// -1 means no trigger end has been recorded yet.
        /// </summary>
        public long TriggerEndFrameIndex { get; private set; } = -1;

        public bool IsTriggerEnd { get; private set; }
        public CameraArrayContext(int frameIndex, int camNum, int masterCamIndex)
        {
            _masterCamIndex = masterCamIndex;
            FrameIndex = frameIndex;
            LargeFrames = new LargeFrame[camNum];
        }

        public void SetImage(int index, IBitmapData buffer)
        {
            // index must be below camNum. A slot that is already set is replaced, and the new
            // frame is tagged with this context's FrameIndex.
            LargeFrames[index] = new LargeFrame(buffer, FrameIndex);
        }

        public void Finish()
        {
            FinishTime = DateTime.Now;
            IsFinished = true;
        }

        public void SetTriggerEnd(long triggerEndFrameIndex, DateTime triggerEndFrameTime)
        {
            TriggerEndFrameIndex = triggerEndFrameIndex;
            EndTime = triggerEndFrameTime;
            IsTriggerEnd = true;
        }

        public void SetTriggerStarted(DateTime cameraFrameTimeStamp)
        {
            StartTime = cameraFrameTimeStamp;
        }

        /// <summary>
        /// Sets IsCanceled before calling Finish, so a canceled context also reads as finished and
        /// gets a FinishTime.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
            Finish();
        }

        /// <summary>
        /// True only when every slot holds a finished frame. A slot that is still null throws when
        /// its IsFinished is read.
        /// </summary>
        public bool IsAllFinished() => Array.TrueForAll(LargeFrames, d => d.IsFinished);

        public void Dispose()
        {
            LargeFrames?.DisposeAll();
        }
    }
}
