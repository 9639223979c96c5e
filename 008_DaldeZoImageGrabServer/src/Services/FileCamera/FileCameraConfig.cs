/*
 * Settings for a simulated camera that replays raw image files found in subfolders of FolderPath.
 * StrideHeight, EnableSlice, Repeat and RepeatCount have no setters, so the service always slices
 * at 2500 lines and never repeats.
 */
using SysaLix.Service;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;

namespace DaldeZo.ImageGrabServer.Services.FileCamera
{
    internal class FileCameraConfig : ConfigDataBase
    {
        /// <summary>
        /// Turns on the trace message the service writes for each replayed file.
        /// </summary>
        [DisplayName("输出图像文件名")]
        public bool EnableOutputMessage { get; set; }
        /// <summary>
        /// The service reports this value as both Index and BoardIndex.
        /// </summary>
        [DisplayName("相机编号（0开始）")]
        public int Index { get; set; }
        [DisplayName("切片高度")]
        public int StrideHeight => 2500;
        [DisplayName("启用切片")]
        public bool EnableSlice => true;
        public bool IsMaster { get; set; }
        [DisplayName("文件夹路径")]
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(UITypeEditor))]
        public string FolderPath { get; set; } = @"\\192.168.0.7\项目资料\PCB AOI检测\采集数据\FetchImage";
        [DisplayName("图像文件名")]
        public string ImageFileName { get; set; } = @"Vulcan-CL Frame Grabber_0.raw";
        [DisplayName("Repeat")]
        public bool Repeat { get; }=false;
        public int RepeatCount { get; } = 100;
    }
}
