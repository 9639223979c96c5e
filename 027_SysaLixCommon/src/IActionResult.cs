using System;

namespace SysaLix.Common
{
    /// <summary>
    /// The outcome of an operation: whether it succeeded, a code, a message and the exception
    /// behind a fault.
    /// </summary>
    public interface IActionResult
    {
        bool Success { get; }
        int Code { get; }
        string Message { get; }
        Exception Exception { get; }
    }

    public interface IActionResult<out T> : IActionResult
    {
        T Data { get; }
    }
}
