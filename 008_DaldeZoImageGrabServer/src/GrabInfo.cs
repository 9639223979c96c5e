using SysaLix.Imaging;

namespace DaldeZo.ImageGrabServer;

/// <summary>
///     取图任务
/// </summary>
public class GrabInfo
{
    /// <summary>
    ///     步长高度
    /// </summary>
    public int StrideHeight { get; set; } = 1;

    /// <summary>
    ///     抬相机
    /// </summary>
    public int[] CameraLifts { get; set; } = Array.Empty<int>();

    /// <summary>
    ///     启动时间
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    ///     结束时间
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    ///     实际完成时间
    /// </summary>
    public DateTime FinishedTime { get; set; }

    /// <summary>
    ///     相机数量
    /// </summary>
    public int CameraNum { get; set; }

    /// <summary>
    ///     相机重叠量
    /// </summary>
    public int[] CameraOverlaps { get; set; } = Array.Empty<int>();

    /// <summary>
    ///     相机图像宽度
    /// </summary>
    public int CameraImageWidth { get; set; }

    /// <summary>
    ///     相机偏移
    /// </summary>
    public int[] CameraOffsetY { get; set; } = Array.Empty<int>();

    /// <summary>
    ///     网格偏移量
    /// </summary>
    public int GridOverlap { get; set; }

    /// <summary>
    ///     缩略图因数
    /// </summary>
    public int ThumbnailScale { get; set; }

    /// <summary>
    ///     每个相机中的块数
    /// </summary>
    public int GridHerPerCam { get; set; } = 1;

    /// <summary>
    ///     图像总长度
    /// </summary>
    public int FullHeight { get; set; }

    /// <summary>
    ///     板状态
    /// </summary>
    public BoardStatus BoardStatus { get; set; }

    /// <summary>
    ///     图像格式
    /// </summary>
    public KnownFormat PixelFormat { get; set; }

    /// <summary>
    ///     按y方向的比例
    /// </summary>
    public float ScaleRatioY { get; set; } = 1.0f;

    /// <summary>
    ///     使用插值
    /// </summary>
    public bool UseBic { get; set; }

    #region Function

    /// <summary>
    ///     每个相机的图像数量
    /// </summary>
    /// <returns>返回</returns>
    public int GetImageNumPerCamera()
    {
        // Rounds up so a partial last stride still counts as an image, e.g. FullHeight 1000 and
        // StrideHeight 300 give 4. StrideHeight must not be zero; the float division then yields
        // infinity or NaN rather than throwing.
        return (int)Math.Ceiling(FullHeight / (float)StrideHeight);
    }

    /// <summary>
    ///     块宽度
    /// </summary>
    /// <returns>返回</returns>
    public int GetBlockWidth()
    {
        // The overlap is taken off once for the whole camera width before splitting it, e.g. width
        // 4096, overlap 96 and 4 blocks give 1000. GridHerPerCam must not be zero.
        return (CameraImageWidth - GridOverlap) / GridHerPerCam;
    }

    /// <summary>
    /// 获取相机抬升量
    /// </summary>
    /// <returns></returns>
    public int[] GetCameraLifts()
    {
        // The result always has CameraNum entries; cameras beyond the configured lifts get 0 and
        // extra lifts are ignored.
        int[] arrC = new int[CameraNum];
        for (int i = 0; i < Math.Min(CameraLifts.Length, CameraNum); ++i)
        {
            arrC[i] = CameraLifts[i];
        }

        return arrC;
    }
    /// <summary>
    ///     获取相机X偏移
    /// </summary>
    /// <returns>返回</returns>
    public int[] GetCameraOffsetX()
    {
        int camNum = CameraNum;
        var camOverlap = CameraOverlaps;
        var offsetX = new int[camNum];
        // Camera 0 stays at 0 and each later camera sits further left by the previous camera's
        // overlap, e.g. overlaps {100, 50} give {0, -100, -150}. CameraOverlaps needs at least
        // CameraNum - 1 entries or this throws.
        for (var i = 1; i < camNum; i++)
        {
            offsetX[i] = offsetX[i - 1];
            offsetX[i] -= camOverlap[i - 1];
        }

        return offsetX;
    }

    #endregion
}
