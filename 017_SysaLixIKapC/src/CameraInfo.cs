/*
 * Camera index and name pair whose equality and hash both use the two fields, so instances work as
 * dictionary or set keys.
 */
using SysaLix.Common;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;

namespace SysaLix.IKapC
{
    public struct CameraInfo
    {
        public uint Index { get; set; }
        public string Name { get; set; }

        public override int GetHashCode()
        {
            // A null Name adds 0 instead of throwing.
            return (int)(Index * 0x187) ^ (Name is null ? 0 : Name.GetHashCode());
        }

        public bool Equals(CameraInfo other)
        {
            // String == compares by value; two null names match.
            return Index == other.Index && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return obj is CameraInfo other && Equals(other);
        }

        public static bool operator ==(CameraInfo c1, CameraInfo c2) => c1.Equals(c2);

        public static bool operator !=(CameraInfo c1, CameraInfo c2) => !c1.Equals(c2);
    }
}
