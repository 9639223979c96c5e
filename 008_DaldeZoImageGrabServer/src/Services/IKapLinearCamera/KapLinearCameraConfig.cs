/*
 * Per-camera settings shown in a property grid: which board to open, an optional board
 * configuration file, the master flag and the input edge that marks trigger end.
 */
using System.ComponentModel;
using System.Windows.Forms.Design;
using SysaLix.IKapBoard;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

internal class KapLinearCameraConfig : ConfigDataBase
{
    [DisplayName("相机索引号")] public int Index { get; set; }

    /// <summary>
    /// Defaults to -1, which DoWork rejects, so a board must be chosen before the service runs.
    /// </summary>
    [DisplayName("采集卡索引号")] public int BoardIndex { get; set; } = -1;

    [DisplayName("配置文件路径")]
    [Editor(typeof(FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string ConfigFilePath { get; set; }


    public bool DetectTriggerEndSignalEdge => true;

    public bool IsMaster { get; set; } = false;
    public int PcieKernalBlockSize { get; set; } = 4;
    public InputEdge TriggerEndSignalEdge { get; set; } = InputEdge.CC1;
}
