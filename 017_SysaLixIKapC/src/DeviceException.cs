/*
 * Exception carrying the raw status code of a failed native call; the serialization constructor
 * restores that code from the stored Code entry.
 */
using System;
using System.Runtime.Serialization;

namespace SysaLix.IKapC
{
    [Serializable]
    public class DeviceException : Exception
    {
        protected DeviceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Code = info.GetUInt32(nameof(Code));
        }

        public uint Code { get; }

        public DeviceException(uint code)
        {
            Code = code;
        }
    }
}
