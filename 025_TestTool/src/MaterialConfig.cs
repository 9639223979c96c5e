/*
 * Holds one optional CoefScale value, null when it is not set.
 */
using SysaLix.EasyCanvas.Shapes;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;

namespace TestTool
{
    class MaterialConfig
    {
        public int? CoefScale { get; set; }

    }
}
