/*
 * Works out which services must run before a given one by walking dependency slots depth first.
 * Each dependency is appended after its own dependencies, so the array is in start order and
 * leaves out the requested item. Any unbound, disabled or Error dependency, or a cycle, fails the
 * whole result with -1. A shared dependency is listed once for each path that reaches it: A
 * needing B and C, both needing D, gives D, B, D, C.
 */
using System.Collections.Generic;
using System.Linq;
using SysaLix.Common;

namespace SysaLix.Service.Runtime
{
    public class SequenceResolverResolver : ISequenceResolver
    {
        public static ISequenceResolver Default { get; } = new SequenceResolverResolver();

        public IActionResult<ContainerItem[]> GetSequence(ContainerItem containerItem)
        {
            var list = new List<ContainerItem>();
            if (!GetSequence(containerItem, list))
            {
                return new ActionResult<ContainerItem[]>(-1, "依赖检测失败");
            }
            return new ActionResult<ContainerItem[]>(list.ToArray());
        }

        private static bool GetSequence(ContainerItem item, ICollection<ContainerItem> list)
        {
            return GetSequence(item, list, new HashSet<ContainerItem>());
        }

        private static bool GetSequence(ContainerItem item, ICollection<ContainerItem> list, ISet<ContainerItem> path)
        {
            // path holds only the current chain and items leave it on success, so meeting an item
            // already in it means a cycle.
            if (!path.Add(item))
            {
                return false;
            }
            foreach (var dItem in item.DependentContext.Items)
            {
                if (dItem.DependentService==null)
                {
                    return false;
                }
                var dItemService = dItem.DependentService;
                if (dItemService.MetaData.StartType == StartType.Disable)
                {
                    return false;
                }

                if (dItemService.Status == ServiceState.Error)
                {
                    return false;
                }
                if (!GetSequence(dItemService, list, path))
                {
                    return false;
                }
                list.Add(dItemService);
            }

            path.Remove(item);
            return true;
        }
    }
}
