using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services
{
    /// <summary>
    /// 资料库 as the reviewer uses it: the CAD thumbnail of a material layer.
    /// </summary>
    public interface IMaterialLib4 : IRoleInterface
    {
        /// <summary>
        /// The caller owns the returned image.
        /// </summary>
        ActionResultValue<IBitmapData> LoadCadThumbnail(string materialName, string layerName);
    }
}
