/*
 * Marks a role interface and exposes the container item associated with it.
 */
namespace SysaLix.Service
{
    public interface IRoleInterface
    {
        ContainerItem ContainerItem { get; }
    }
}
