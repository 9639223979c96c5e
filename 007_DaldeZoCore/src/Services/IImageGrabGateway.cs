/*
 * Role that resolves the IImageServer for a BoardSide and serves that side's thumbnails and
 * thumbnail UNC paths. It also returns single JPEG blocks addressed by board, camera, column and
 * row.
 */
using DaldeZo.Common.Dto;
using DaldeZo.Core.ImageGrab;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;

namespace DaldeZo.Core.Services
{
    public interface IImageGrabGateway : IRoleInterface
    {
        ActionResult<BitmapData> GetThumbnail(BoardSide boardSide,string boardId);

        ActionResult<string> GetThumbnailUncPath(BoardSide boardSide, string boardId);

        ActionResultValue<IImageServer> GetImageServer(BoardSide boardSide);

        ActionResult<byte[]> GetBlockJpegImage(BoardSide boardSide,string boardId, int cam, int col, int row);

        ActionResult Start();
        ActionResult Stop();
    }
}
