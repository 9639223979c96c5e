/*
 * Key-based object storage where each call picks the type, by generic argument or by a Type value.
 * It can also fill an existing object.
 */
using SysaLix.Common;
using System;

namespace SysaLix.Service.Storage
{
    public interface IObjectStorage
    {
        IActionResult<T> Fetch<T>(string key);
        IActionResult<object> Fetch(string key,Type type);
        IActionResult Save<T>(string key, T data);
        IActionResult PopulateObject(string key, object obj);
    }
}
