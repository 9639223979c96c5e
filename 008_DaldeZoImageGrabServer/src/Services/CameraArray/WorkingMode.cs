/*
 * Selects small-frame stitching or large-frame grabbing; each member carries a display
 * description.
 */
using System.ComponentModel;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    public enum WorkingMode
    {
        [Description("小图拼接模式")]
        SmallFrame,

        [Description("大图模式")]
        LargeFrame
    }
}
