/*
 * Holds the editable settings of the material library service: the library root folder and the
 * cache limit for material contexts.
 */
using System.ComponentModel;
using System.Windows.Forms.Design;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.MaterialLib
{
    public class MaterialLibServiceConfig : ConfigDataBase
    {
        [DisplayName("资料文件夹路径"), Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string MaterialLibPath { get; set; } = @"e:\AOI_DATA";

        [DisplayName("资料缓存")]
        public int MaxCacheCount { get; set; } = 12;
    }
}
