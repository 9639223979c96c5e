/*
 * Minimal line-logging contract the frame buffers write to; Logger implements it.
 */
namespace SysaLix.IKapBoard
{
    internal interface ILogger
    {
        void WriteLine(string msg);
    }
}
