using System.ComponentModel;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.MaterialLib
{
    /// <summary>
    /// The material folder is the one the inspector server's material library reads:
    /// &lt;MaterialLibPath&gt;/&lt;material&gt;/&lt;layer&gt;/{MaterialConfig.json, Thumbnail.bmp}.
    /// </summary>
    public class MaterialLibServiceConfig : ConfigDataBase
    {
        [DisplayName("资料文件夹路径")]
        public string MaterialLibPath { get; set; } = "MaterialLib";
    }
}
