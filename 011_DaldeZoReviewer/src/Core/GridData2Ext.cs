using DaldeZo.Core.Dto;

namespace DaldeZo.Reviewer.Core
{
    internal static class GridData2Ext
    {
        /// <summary>
        /// The block's "row-camera-column" id, which names its image files in the side's folder
        /// (the inspector writes them under ImageServerBlock.GetNewId, the same form).
        /// </summary>
        public static string GetNewId(this GridData2 block) => block.GetId();
    }
}
