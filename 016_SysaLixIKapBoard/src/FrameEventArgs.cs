/*
 * Event arguments carrying a captured Frame; FrameIndex is read from the frame once, when the
 * arguments are built.
 */
using System;

namespace SysaLix.IKapBoard
{
    public class FrameEventArgs : EventArgs
    {
        public long FrameIndex
        {
            get;
        }

        public Frame Frame
        {
            get;
        }

        public FrameEventArgs(Frame frame)
        {
            FrameIndex = frame.FrameIndex;
            Frame = frame;
        }
    }
}
