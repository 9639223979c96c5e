using System;
using System.Runtime.Serialization;

namespace SysaLix.Common
{
    [DataContract]
    public class ActionResult : IActionResult
    {
        public static ActionResult OK { get; } = new ActionResult();

        [DataMember]
        public bool Success { get; private set; }
        [DataMember]
        public int Code { get; private set; }
        [DataMember]
        public string Message { get; private set; }
        public Exception Exception { get; }

        protected ActionResult()
        {
            Success = true;
        }

        public ActionResult(int code, string message) : this(code, message, null)
        {
        }

        public ActionResult(int code, Exception ex) : this(code, ex?.Message, ex)
        {
        }

        public ActionResult(int code, string message, Exception ex)
        {
            Code = code;
            Message = message;
            Exception = ex;
        }

        public ActionResult(IActionResult result)
        {
            Success = result.Success;
            Code = result.Code;
            Message = result.Message;
            Exception = result.Exception;
        }

        public static implicit operator bool(ActionResult result) => result != null && result.Success;

    }

    [DataContract]
    public class ActionResult<T> : ActionResult, IActionResult<T>
    {
        [DataMember]
        public T Data { get; private set; }

        public ActionResult(T serviceInstance)
        {
            Data = serviceInstance;
        }

        public ActionResult(int code, string message) : base(code, message)
        {
        }

        public ActionResult(int code, Exception ex) : base(code, ex)
        {
        }

        public ActionResult(int code, string message, Exception ex) : base(code, message, ex)
        {
        }

        public ActionResult(IActionResult result) : base(result)
        {
            if (result is IActionResult<T> typed)
                Data = typed.Data;
        }
    }
}
