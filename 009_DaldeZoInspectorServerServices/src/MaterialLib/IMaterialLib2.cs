using DaldeZo.Common.Material;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.MaterialLib
{
    /// <summary>
    /// The material library as the inspection uses it: the CAD images of one material layer.
    /// </summary>
    public interface IMaterialLib2 : IRoleInterface
    {
        ActionResult<MaterialContext> GetMaterialContext(MaterialNameItem materialName);
    }
}
