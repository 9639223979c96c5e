using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    // The rest of the Windows firewall type library that Firewall.cs refers to, declared the same
    // way (values and IID as the Windows SDK's icftypes.h and netfw.h give them).

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256,
    }

    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0,
        NET_FW_SCOPE_LOCAL_SUBNET = 1,
        NET_FW_SCOPE_CUSTOM = 2,
        NET_FW_SCOPE_MAX = 3,
    }

    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = 0x7FFFFFFF,
    }

    /// <summary>
    /// The rule collection of INetFwPolicy2; none of its members is used here.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules
    {
    }
}
