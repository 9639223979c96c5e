/*
 * Declares the board grid layouts, the line trigger sources and the work modes that are used to
 * set up image grabbing.
 */
namespace DaldeZo.ImageGrabServer
{
    /// <summary>
    /// 采集卡板载网格方案
    /// </summary>
    public enum GridScheme
    {
        /// <summary>
        /// Members take their values in declaration order, starting with 0 here, so inserting or
        /// reordering a member shifts the value of every later member.
        /// </summary>
        Cols_3_Overlap__60__Width_5120,
        Cols_3_Overlap__72__Width_5116,
        Cols_3_Overlap__84__Width_5112,
        Cols_3_Overlap__96__Width_5108,
        Cols_3_Overlap_108__Width_5104,
        Cols_3_Overlap_120__Width_5100,

        /// <summary>
        /// Within each column count, each step up in the overlap value lowers the width value by 4,
        /// as with 3 columns going from 60/5120 to 72/5116.
        /// </summary>
        Cols_4_Overlap__60__Width_3840,
        Cols_4_Overlap__76__Width_3836,
        Cols_4_Overlap__92__Width_3832,
        Cols_4_Overlap_108__Width_3828,

        Cols_5_Overlap__60__Width_3072,
        Cols_5_Overlap__80__Width_3068,
        Cols_5_Overlap_100__Width_3064,
        Cols_5_Overlap_120__Width_3060,

        Cols_6_Overlap__60__Width_2560,
        Cols_6_Overlap__84__Width_2556,
        Cols_6_Overlap_108__Width_2552,

        Cols_7_Overlap__76__Width_2192,
        Cols_7_Overlap_104__Width_2188,

        Cols_8_Overlap__60__Width_1920,
        Cols_8_Overlap__92__Width_1916,
    }
}

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 线阵相机触发源
    /// </summary>
    public enum LineTriggerSource
    {
        Internal,
        External
    }

    public enum WorkMode
    {
        /// <summary>
        /// 自由拍照，没有触发信号
        /// </summary>
        FreeRun,

        /// <summary>
        /// 触发拍照模式，由传动装置发出触发信号
        /// </summary>
        Trigger
    }

}
