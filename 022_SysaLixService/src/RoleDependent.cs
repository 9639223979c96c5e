/*
 * Describes one dependency slot a component declares: an id, a display name, an optional
 * description, and the role interface type the bound service must provide. FromInterface<T> fills
 * that type from typeof(T), with T limited to IRoleInterface at compile time.
 */
using System;

namespace SysaLix.Service
{
    public class RoleDependent
    {
        public RoleDependent(string id, string name, string description,Type roleInterfaceType)
        {
            Id = id;
            Name = name;
            Description = description;
            RoleInterfaceType = roleInterfaceType;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        public Type RoleInterfaceType { get; }

        public static RoleDependent FromInterface<T>(string id, string name, string description = null) where T : IRoleInterface
        {
            return new RoleDependent(id, name, description, typeof(T));
        }

    }


}
