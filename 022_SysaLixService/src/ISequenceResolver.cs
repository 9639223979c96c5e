/*
 * Resolves a sequence of container items for a given item, wrapped in an action result.
 */
using SysaLix.Common;

namespace SysaLix.Service
{
    public interface ISequenceResolver
    {
        IActionResult<ContainerItem[]> GetSequence(ContainerItem containerItem);
    }
}
