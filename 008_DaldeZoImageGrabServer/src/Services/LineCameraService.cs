/*
 * Defines two value types for line-camera capture: a segment that tags an image with its row,
 * camera index and line count, and a settings struct whose constructor sets free-run mode,
 * software frame trigger and internal line trigger.
 */
using DaldeZo.Common;
using SysaLix.Imaging;

namespace DaldeZo.ImageGrabServer.Services;


/// <summary>
/// 行相机片段
/// </summary>
public readonly struct CameraFrameSegment : IDisposable
{
    /// <summary>
    /// 构造
    /// </summary>
    /// <param name="rowIndex"></param>
    /// <param name="cameraIndex"></param>
    /// <param name="image"></param>
    /// <param name="lines"></param>
    public CameraFrameSegment(int rowIndex, int cameraIndex, IBitmapData image, int lines)
    {
        RowIndex = rowIndex;
        CameraIndex = cameraIndex;
        Image = image;
        Lines = lines;
    }

    public IBitmapData Image { get; }
    public int CameraIndex { get; }
    public int RowIndex { get; }
    public int Lines { get; }

    /// <summary>
    /// Copies of this struct share one Image reference, so disposing any copy disposes the image
    /// for all of them; only one holder should call Dispose.
    /// </summary>
    public void Dispose()
    {
        Image?.Dispose();
    }
}
public struct Configuration
{
    /// <summary>
    /// This constructor runs only for new Configuration(); default(Configuration) and array
    /// elements skip it and get zero values for every member.
    /// </summary>
    public Configuration()
    {
        Width = 0;
        Height = 0;
        WorkMode = WorkMode.FreeRun;
        FrameTriggerSource = FrameTriggerSource.Software;
        LineTriggerSource = LineTriggerSource.Internal;
        ActiveFrameMode = false;
        BufferCount = 0;
        UseExternalBuffer = false;
        IntegrationTriggerFrequency = 0;
    }

    /// <summary>
    /// The readonly getters let these properties be read on in or readonly instances without a
    /// defensive copy.
    /// </summary>
    public int Width { readonly get; set; }
    public int Height { readonly get; set; }
    public WorkMode WorkMode { readonly get; set; }
    public FrameTriggerSource FrameTriggerSource { readonly get; set; }
    public LineTriggerSource LineTriggerSource { readonly get; set; }
    public bool ActiveFrameMode { readonly get; set; }
    public int BufferCount { readonly get; set; }
    public bool UseExternalBuffer { readonly get; set; }
    public int IntegrationTriggerFrequency { readonly get; set; }
}
