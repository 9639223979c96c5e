/*
 * Tells where a board's image is currently held, if anywhere.
 */
namespace DaldeZo.ImageGrabServer.Services.BoardManager
{
    public enum StorageStatus
    {
        Empty,          // 没有，没有图像手续，肯定要重新抓图
        Memory,         // 在内存中
        Disk,           // 在硬盘中
        MemoryAndDisk   // 内存+硬盘
    }
}
