/*
 * Immutable snapshot of a frame buffer's width, height, line count and its empty, transferring and
 * full flags, as Frame.GetBufferStatus returns it.
 */
namespace SysaLix.IKapBoard
{
    public struct BufferStatus
    {
        public BufferStatus(int width, int height, int lines, bool isEmpty, bool isTransferring, bool isFull)
        {
            Width = width;
            Height = height;
            Lines = lines;
            IsEmpty = isEmpty;
            IsTransferring = isTransferring;
            IsFull = isFull;
        }

        public int Width { get; }

        public int Height { get; }

        public int Lines { get; }

        public bool IsEmpty { get; }

        public bool IsTransferring { get; }

        public bool IsFull { get; }
    }
}
