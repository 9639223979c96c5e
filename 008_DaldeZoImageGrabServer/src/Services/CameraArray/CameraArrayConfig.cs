/*
 * Holds the settings for a camera array as public properties with defaults. Category, DisplayName,
 * Description, TypeConverter and Editor attributes let a property grid group, label and edit them
 * under six sections: basic, large-frame mode, small-frame mode, camera, array and other. The
 * class only stores values and does no checking between them, such as between the camera count and
 * the comma-separated lists.
 */
using SysaLix.Service;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;

namespace DaldeZo.ImageGrabServer.Services.CameraArray
{
    internal class CameraArrayConfig : ConfigDataBase
    {
        /// <summary>
        /// Edited through DescriptionEnumConverter and defaults to SmallFrame. Large-frame and
        /// small-frame mode each have their own section below.
        /// </summary>
        [Category("基础")]
        [DisplayName("工作模式")]
        [TypeConverter(typeof(SysaLix.Briterio.PropertyConvertor.DescriptionEnumConverter))]
        public WorkingMode WorkingMode { get; set; } = WorkingMode.SmallFrame;
        [Category("基础")]
        [DisplayName("仅使用主相机信号")]
        public bool UseMasterEventOnly { get; set; } = false;
        /// <summary>
        /// Limit in pixels with a default of 100000, far above the default ImageHeight of 5000.
        /// </summary>
        [Category("基础")]
        [DisplayName("最大高度")]
        [Description("单位：像素")]
        public int MaxHeight { get; set; } = 100000;
        [Category("基础")]
        [DisplayName("分割方式")]
        [TypeConverter(typeof(SysaLix.Briterio.PropertyConvertor.DescriptionEnumConverter))]
        public SplitBehavior SplitBehavior { get; set; } = SplitBehavior.TriggerEndSignal;

        /// <summary>
        /// Milliseconds, per the display name. The large-frame and small-frame modes keep separate
        /// timeouts, both 500 by default.
        /// </summary>
        [Category("大图模式")]
        [DisplayName("相机取图超时（ms）")]
        [Description("超时时间内没有获取到相机图像则认为当前板子结束")]
        public int LargeFrameTimeout { get; set; } = 500;

        /// <summary>
        /// This small-frame buffer count is separate from CameraBufferCount in the camera section,
        /// and each has its own default.
        /// </summary>
        [Category("小图模式")]
        [DisplayName("缓冲区数量")]
        public int BufferCount { get; set; } = 1;
        [Category("小图模式")]
        [DisplayName("相机取图超时（ms）")]
        [Description("超时时间内没有获取到相机图像则认为当前板子结束")]
        public int SmallFrameTimeout { get; set; } = 500;

        /// <summary>
        /// Overlaps, LiftPixels and OffsetY are described as needing a number of values tied to
        /// this count, but they are not updated when it changes.
        /// </summary>
        [Category("相机")]
        [DisplayName("相机数量")]
        public int CameraArrayCount { get; set; } = 4;
        [Category("相机")]
        [DisplayName("图像宽度")]
        [Description("单位：像素")]
        public int ImageWidth { get; set; } = 15420;
        [Category("相机")]
        [DisplayName("图像高度")]
        [Description("单位：像素")]
        public int ImageHeight { get; set; } = 5000;
        /// <summary>
        /// Has no setter, so it always reads false and cannot be changed through configuration.
        /// </summary>
        [Category("相机")]
        [DisplayName("使用外部缓冲区")]
        public bool UseExternalBuffer => false;//是否使用外部内存缓冲区
        [Category("相机")]
        [DisplayName("缓冲区数量")]
        public int CameraBufferCount { get; set; } = 10;
        [Category("相机")]
        [DisplayName("帧触发方式")]
        public FrameTriggerSource FrameTriggerSource { get; set; } = FrameTriggerSource.External;

        [Category("相机")]
        [DisplayName("行触发方式")]
        public LineTriggerSource LineTriggerSource { get; set; } = LineTriggerSource.External;
        /// <summary>
        /// Comma-separated text with one value fewer than CameraArrayCount; the three zeros fit the
        /// default of four cameras. The text is kept as entered and is not parsed here.
        /// </summary>
        [Category("阵列")]
        [DisplayName("水平重叠")]
        [Description("单位：像素，英文逗号[,]分割，个数为相机数量-1")]
        public string Overlaps { get; set; } = "0,0,0";
        /// <summary>
        /// One value per camera; the default holds four values to match the default of four
        /// cameras.
        /// </summary>
        [Category("阵列")]
        [DisplayName("斜切距离")]
        [Description("单位：像素，英文逗号[,]分割，个数为相机数量")]
        public string LiftPixels { get; set; } = "0,0,0,0";
        /// <summary>
        /// One value per camera, with the same four-value default.
        /// </summary>
        [Category("阵列")]
        [DisplayName("前后偏移")]
        [Description("单位：像素，英文逗号[,]分割，个数为相机数量")]
        public string OffsetY { get; set; } = "0,0,0,0";
        /// <summary>
        /// Float factor with a default of 1.
        /// </summary>
        [Category("阵列")]
        [DisplayName("纵向比例")]
        public float ScaleRatioY { get; set; } = 1;
        /// <summary>
        /// Browsable(false) hides this from the property grid, though it is still a settable public
        /// property.
        /// </summary>
        [Category("其他")]
        [Browsable(false)]
        [DisplayName("标定图像文件夹")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(UITypeEditor))]
        public string CalibrationImagePath { get; set; } = @"E:\BoardImages\9.899C01-NG1";
    }
}
