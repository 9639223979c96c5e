/*
 * Exception that the discoverer uses to wrap type and assembly scan failures, with the cause kept
 * as InnerException.
 */
using System;
using System.Runtime.Serialization;



namespace SysaLix.Service
{
    [Serializable]
    public class ServiceException : Exception
    {
        protected ServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ServiceException()
        {
        }

        public ServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
