namespace SysaLix.Briterio.SDK.Project
{
    /// <summary>
    /// Describes a project found by a project loader; carried by <see cref="Briterio.Project.ResolveProjectInfoErrorEventArgs"/>.
    /// </summary>
    public class ProjectInfo
    {
    }
}
