/*
 * Gives each service id its own JSON file storage in a subfolder named by the id under one root
 * folder, and deletes that subfolder on Remove.
 */
using System.Collections.Generic;
using System.IO;
using SysaLix.Common;
using SysaLix.Service.Storage;

namespace SysaLix.Service
{
    public class LocalServiceDataStorage : IServiceDataStorage
    {
        private readonly string _folder;

        private readonly Dictionary<string, IObjectStorage> _storage = new Dictionary<string, IObjectStorage>();

        public LocalServiceDataStorage(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The first call for an id creates the storage and caches it, so later calls for the same
        /// id return that same object.
        /// </summary>
        public IObjectStorage GetStorage(string serviceId)
        {
            if (_storage.TryGetValue(serviceId, out var result))
            {
                return result;
            }
            result = new JsonFileStorage(Path.Combine(_folder, serviceId),".json");
            _storage.Add(serviceId, result);
            return result;
        }

        /// <summary>
        /// A missing folder still returns OK; a failed delete returns -1 carrying the exception,
        /// and the cached storage for the id stays in the dictionary.
        /// </summary>
        public IActionResult Remove(string serviceId)
        {
            try
            {
                var folder = new DirectoryInfo(Path.Combine(_folder, serviceId));
                if (folder.Exists)
                {
                    folder.Delete(recursive: true);
                }
                return ActionResult.OK;
            }
            catch (System.Exception e)
            {
                return new ActionResult(-1, e);
            }
        }
    }
}
