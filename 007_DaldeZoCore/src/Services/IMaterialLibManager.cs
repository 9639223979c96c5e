/*
 * Extends the material library with a manager dialog, an editor dialog and saving for
 * MaterialConfigData, plus events raised with the MaterialNameItem that was added or removed.
 */
using System;
using SysaLix.Common;
using SysaLix.Service;
using DaldeZo.Common.Material;




namespace DaldeZo.Core.Services
{
    public interface IMaterialLibManager : IMaterialLib, IRoleInterface
    {
        /// <summary>
        /// 显示AI材料库对话框，需要把该对话框以非模态的方式显示
        /// (子类需要实现) 
        /// </summary>
        ActionResultValue ShowManagerDialog();


        ActionResultValue ShowEditorDialog(MaterialConfigData materialData);

        ActionResultValue SaveMaterialData(MaterialConfigData materialData);

        event EventHandler<MaterialNameItem> MaterialAdded;

        event EventHandler<MaterialNameItem> MaterialRemoved;
    }
}
