/*
 * Defines the imaging library's exception types. ImageException is the common base, and
 * FormatNotSupportedException and OutOfSizeException derive from it, so callers can catch either
 * the specific case or every image error at once.
 */
using System;
using System.Runtime.Serialization;

namespace SysaLix.Imaging.Exceptions
{
    [Serializable]
    public class ImageException : Exception
    {
        /// <summary>
        /// Serialization constructor required by the Serializable pattern; each derived type
        /// repeats it and passes it on to its base.
        /// </summary>
        protected ImageException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ImageException() { }
        public ImageException(string message) : base(message) { }
    }

    /// <summary>
    /// 像素格式不受支持
    /// </summary>
    [Serializable]
    public class FormatNotSupportedException : ImageException
    {
        protected FormatNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public FormatNotSupportedException(string message) : base(message) { }
    }

    /// <summary>
    /// 区域超出图像范围
    /// </summary>
    [Serializable]
    public class OutOfSizeException : ImageException
    {
        protected OutOfSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public OutOfSizeException(string message) : base(message) { }
    }
}
