/*
 * Carries only the index of a lost frame; no image data is attached.
 */
using System;

namespace SysaLix.IKapBoard
{
    public class LostFrameEventArgs : EventArgs
    {
        public long FrameIndex
        {
            get;
        }

        public LostFrameEventArgs(long frameIndex)
        {
            FrameIndex = frameIndex;
        }
    }
}
