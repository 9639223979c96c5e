/*
 * Exception carrying the numeric code of a failed native board call, so callers can tell failures
 * apart.
 */
using System;
using System.Runtime.Serialization;

namespace SysaLix.IKapBoard
{
    [Serializable]
    public class DeviceException : Exception
    {
        protected DeviceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restores Code from the serialization entry named after the property.
            Code = info.GetInt32(nameof(Code));
        }

        public int Code { get; }

        public DeviceException(int code) : base()
        {
            Code = code;
        }
    }
}
