/*
 * Interface that splits a board's image into blocks, keyed by board id. LoadBoard takes the
 * outline rectangle and angle and reports the block count. PopGrid returns one block with a
 * finished flag. The other members cancel a load, query progress or fetch a thumbnail.
 */
using DaldeZo.Common.Dto;

using SysaLix.Common;
using SysaLix.Service;

using System.Drawing;

namespace DaldeZo.ImageGrabServer.Services
{
    public interface IBlockDistributor : IRoleInterface
    {
        ActionResult LoadBoard(string boardId, Rectangle outbox, float angle, out int totalBlocks);

        ActionResult CancelLoadBoard(string boardId);

        ActionResult PopGrid(string boardId, out ImageServerBlock grid, out bool isFinished);

        ActionResult GetStatus(string boardId, out int totalBlocks, out int queueLen);

        ActionResult GetThumbnail(string boardId, out byte[] jpegData);

        ActionResult GetThumbnailUncPath(string boardId, out string thumbnailFilePath);
    }
}
