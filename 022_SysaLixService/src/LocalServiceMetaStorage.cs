/*
 * Keeps each service's metadata as a JSON file named by the service id with a .meta extension, in
 * one folder that the constructor creates if it is absent. Add and Update both overwrite that
 * file; reads deserialize it with Json.NET into ServiceMetaData and wrap it in a ServiceMeta bound
 * to this storage.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SysaLix.Common;
using Newtonsoft.Json;

namespace SysaLix.Service
{
    public sealed class LocalServiceMetaStorage : IServiceMetaStorage
    {
        private readonly DirectoryInfo _folder;

        public LocalServiceMetaStorage(string folder)
        {
            _folder = Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The file list is taken when Enumerate is called, but sorting, oldest creation time
        /// first, and reading happen only as the result is enumerated, and again on every
        /// enumeration.
        /// </summary>
        public IEnumerable<ServiceMeta> Enumerate()
        {
            return _folder.GetFiles("*.meta")
                .OrderBy(d=>d.CreationTime)
                .Select(fileInfo =>
                {
                    var content=File.ReadAllText(fileInfo.FullName);
                    var info = JsonConvert.DeserializeObject<ServiceMetaData>(content);
                    return new ServiceMeta(this, info);
                });

        }

        public IActionResult<ServiceMeta> GetServiceMeta(string serviceId)
        {
            var fileInfo = new FileInfo(Path.Combine(_folder.FullName, $"{serviceId}.meta"));
            // A missing file gives -1 instead of an exception; a file that cannot be parsed makes
            // Json.NET throw to the caller.
            if (!fileInfo.Exists)
            {
                return new ActionResult<ServiceMeta>(-1, "Not Found");
            }
            var content = File.ReadAllText(fileInfo.FullName);
            var info = JsonConvert.DeserializeObject<ServiceMetaData>(content);
            return new ActionResult<ServiceMeta>(new ServiceMeta(this, info));
        }

        public IActionResult Add(ServiceMetaData info)
        {
            // A missing provider name falls back to the service name before writing, so the
            // fallback is what gets persisted.
            if (info.ProviderName==null)
            {
                info.ProviderName = info.Name;
            }
            // Writes the whole object, replacing any earlier file for the same id.
            File.WriteAllText(Path.Combine(_folder.FullName, $"{info.Id}.meta"),JsonConvert.SerializeObject(info));
            return ActionResult.OK;
        }

        public IActionResult Remove(string serviceId)
        {
            try
            {
                var fileInfo = new FileInfo(Path.Combine(_folder.FullName, $"{serviceId}.meta"));
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                return ActionResult.OK;
            }
            catch (System.Exception e)
            {
                return new ActionResult(-1, e);
            }
        }

        public IActionResult Update(ServiceMetaData info)
        {
            // Update is a full overwrite, just like Add.
            return Add(info);
        }
    }
}
