/*
 * Description of a service provider: its id, name and description, with init-only members.
 */
namespace SysaLix.Service
{
    public record ServiceProviderInfo(string Id, string Name, string Description);
}
