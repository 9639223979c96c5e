using System.ComponentModel;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.VrsOutput
{
    public class VrsOutputServiceConfig : ConfigDataBase
    {
        /// <summary>
        /// Each board gets &lt;OutputPath&gt;/&lt;lot&gt;/&lt;sequence&gt;/ with A&lt;sequence&gt;.vrs and
        /// A_thumbnail_CAM.jpg for the front, B… for the back.
        /// </summary>
        [DisplayName("VRS输出文件夹")]
        public string OutputPath { get; set; } = "VRS";
    }
}
