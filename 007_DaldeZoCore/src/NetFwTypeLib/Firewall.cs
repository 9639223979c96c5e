/*
 * Declares COM interop interfaces for the Windows Firewall API in the NetFwTypeLib namespace. The
 * Guid attribute binds each interface to its COM type, and each member's DispId must match the ID
 * the COM component defines. Access runs from INetFwMgr.LocalPolicy to
 * INetFwPolicy.CurrentProfile, whose profile exposes the globally open ports and the authorized
 * applications. INetFwPolicy2 separately exposes the per-profile enabled state and the rule
 * collection. Strings cross the boundary as BSTRs.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// TypeIdentifier together with ComImport and Guid makes this declaration type-equivalent to
    /// any other declaration of the same COM interface. Instances can therefore pass between
    /// assemblies that each declare it.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    public interface INetFwAuthorizedApplication
    {
        /// <summary>
        /// Display name of the authorized application entry, marshaled as a BSTR in both
        /// directions.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Full path of the program's executable; INetFwAuthorizedApplications.Remove takes the
        /// same kind of path to delete an entry.
        /// </summary>
        [DispId(2)]
        string ProcessImageFileName
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Whether the authorization is active; on a COM interface a bool is marshaled as
        /// VARIANT_BOOL by default.
        /// </summary>
        [DispId(6)]
        bool Enabled
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(6)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// Collection of authorized applications: entries are added as INetFwAuthorizedApplication
    /// objects and removed one at a time by executable path.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);

        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] [MarshalAs(UnmanagedType.BStr)] string imageFileName);

        /// <summary>
        /// DispId -4 is the standard COM ID for a new enumerator. The custom marshaler turns the
        /// returned IEnumVARIANT into an IEnumerator, and new hides IEnumerable.GetEnumerator so
        /// that foreach uses this member.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    public interface INetFwMgr
    {
        /// <summary>
        /// Starting point for reaching the current profile's open ports and authorized
        /// applications.
        /// </summary>
        [DispId(1)]
        INetFwPolicy LocalPolicy
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7")]
    public interface INetFwOpenPort
    {
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Port, protocol and scope together describe the opening; INetFwOpenPorts.Remove needs the
        /// same port number and protocol to find it.
        /// </summary>
        [DispId(3)]
        NetFwTypeLib.NET_FW_IP_PROTOCOL_ Protocol
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(3)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(4)]
        int Port
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(4)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(5)]
        NetFwTypeLib.NET_FW_SCOPE_ Scope
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(5)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(7)]
        bool Enabled
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(7)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2")]
    public interface INetFwOpenPorts : IEnumerable
    {
        /// <summary>
        /// Deletes the open port that matches both the number and the protocol.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] int portNumber, [In] NetFwTypeLib.NET_FW_IP_PROTOCOL_ ipProtocol);

        /// <summary>
        /// Same enumeration bridge as in INetFwAuthorizedApplications, here yielding the open
        /// ports.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    public interface INetFwPolicy
    {
        [DispId(1)]
        NetFwTypeLib.INetFwProfile CurrentProfile
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// Parameterized COM property FirewallEnabled, read or written in C# as
        /// policy[profileType]; IndexerName keeps the COM-visible name.
        /// </summary>
        [IndexerName("FirewallEnabled")]
        [DispId(2)]
        bool this[[In] NetFwTypeLib.NET_FW_PROFILE_TYPE2_ profileType]
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(2)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Rule collection of this policy interface, separate from the profile-based ports and
        /// applications lists.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    public interface INetFwProfile
    {
        /// <summary>
        /// Ports opened for every program under this profile, as opposed to the per-application
        /// authorizations.
        /// </summary>
        [DispId(8)]
        INetFwOpenPorts GloballyOpenPorts
        {
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(10)]
        INetFwAuthorizedApplications AuthorizedApplications
        {
            [DispId(10)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
