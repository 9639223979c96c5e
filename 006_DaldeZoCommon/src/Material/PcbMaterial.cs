/*
 * Project type for PCB materials on the DefaultProjectBase framework. Every instance reports the
 * same "AOI" ProjectType, and ValidateData returns OK for any data.
 */
using SysaLix.Briterio.Default;
using SysaLix.Briterio.SDK.Project;
using SysaLix.Common;
using System;

namespace DaldeZo.Common.Material
{
    public class PcbMaterial : DefaultProjectBase
    {
        /// <summary>
        /// This is created once and shared by all instances, so TypeInfo returns the same object
        /// each time.
        /// </summary>
        private static readonly ProjectType _typeInfo = new ProjectType("AOI");

        public override ProjectType TypeInfo => _typeInfo;
        public PcbMaterial() { }
        /// <summary>
        /// Chaining to the parameterless constructor keeps any setup added there before Name is
        /// assigned.
        /// </summary>
        public PcbMaterial(string name) : this()
        {
            Name = name;
        }

        public override IActionResult ValidateData() => ActionResult.OK;
        public override IProject Clone(string newName = null)
        {
            throw new NotImplementedException();
        }
    }
}
