/*
 * Stores objects of one type by string key: fetch one, save one, or fill an existing object.
 */
using SysaLix.Common;

namespace SysaLix.Service.Storage
{
    public interface IObjectStorage<T>
    {
        IActionResult<T> Fetch(string key);
        IActionResult Save(string key, T data);
        IActionResult PopulateObject(string key, T obj);
    }
}
