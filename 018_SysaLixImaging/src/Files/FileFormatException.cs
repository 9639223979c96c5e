/*
 * Image exception for file format problems, with the standard message and serialization
 * constructors.
 */
using SysaLix.Imaging.Exceptions;
using System;
using System.Runtime.Serialization;

namespace SysaLix.Imaging.Files
{
    [Serializable()]
    public class FileFormatException : ImageException
    {
        protected FileFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public FileFormatException() { }
        public FileFormatException(String message) : base(message) { }
    }
}
