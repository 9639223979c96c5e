/*
 * Immutable pairing of the input edge that fired with a frame index; both are set only through the
 * constructor.
 */
namespace SysaLix.IKapBoard
{
    public struct GenericInputEventData
    {
        public InputEdge InputEdge
        {
            get;
        }

        public long FrameIndex
        {
            get;
        }

        public GenericInputEventData(InputEdge inputEdge, long frameIndex)
        {
            InputEdge = inputEdge;
            FrameIndex = frameIndex;
        }
    }
}
