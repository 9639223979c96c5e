/*
 * Holds the grab service's editable settings. The Category, DisplayName, Description, Editor and
 * ReadOnly attributes decide how each property is grouped, labelled and edited in a property grid.
 * The folder settings open a folder picker there, and BoardSide is shown through
 * DescriptionEnumConverter.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using DaldeZo.Common.Dto;
using SysaLix.Briterio.PropertyConvertor;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.ImageGrab
{
    class ImageGrabConfig : ConfigDataBase
    {
        [Category("基础信息")]
        [TypeConverter(typeof(DescriptionEnumConverter))]
        public BoardSide BoardSide { get; set; }

        [Category("数据存储")]
        [DisplayName("共享路径")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string SharePath { get; set; }

        [Category("基础信息")]
        [DisplayName("自动开始采集")]
        public bool AutoStartGrab { get; set; } = false;

        [Category("数据存储")]
        [DisplayName("数据存储目录")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string DataSavePath { get; set; } = @"E:\PCB_CameraPool";

        [Category("图像编码参数")]
        [DisplayName("编码线程数")]
        public int EncodingThreads { get; set; } = 32;

        [Category("Block切割参数")]
        [DisplayName("横向切割方案")]
        public GridScheme GridSchema { get; set; } = GridScheme.Cols_5_Overlap_100__Width_3064;

        [Category("Block切割参数")]
        [DisplayName("切割高度")]
        [Description("单位：像素")]
        public int StrideHeight { get; set; } = 5_000;

        /// <summary>
        /// ReadOnly affects only the property grid; code can still assign this value.
        /// </summary>
        [DisplayName("缩略图缩小倍数")]
        [ReadOnly(true)]
        public int ThumbnailScale { get; set; } = 10;

        /// <summary>
        /// The setting applies only through whatever reads this configuration.
        /// </summary>
        [Category("数据存储高级参数")]
        [DisplayName("UseBic")]
        public bool UseBic { get; set; } = true;
    }
}
