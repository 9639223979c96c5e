/*
 * Groups frame buffer monitors with an index, a refresh call and a queue length.
 */
namespace DaldeZo.ImageGrabServer.Services
{
    interface IBufferMonitor
    {
        IFrameBufferMonitor[] Buffers { get; }

        int Index { get; }

        void Update();

        int FrameQueueLength { get; }
    }
}
