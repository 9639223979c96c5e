/*
 * Extension helpers that treat all of a canvas's layers as one pool of objects, to clear or
 * enumerate them together.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SysaLix.EasyCanvas
{
    public static class CanvasExt
    {
        public static void ClearObjects(this Canvas canvas)
        {
            foreach (var layer in canvas.Layers)
            {
                layer.Objects.Clear();
            }
        }

        public static IEnumerable<RoiObject> GetAllObjects(this Canvas canvas)
        {
            // Deferred and flattened in layer order, so objects of earlier layers come first.
            return canvas.Layers.SelectMany(d => d.Objects);
        }
    }
}
