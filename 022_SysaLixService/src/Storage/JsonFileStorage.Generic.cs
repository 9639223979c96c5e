/*
 * Stores values of one type as JSON files through Newtonsoft.Json, one file per key in a folder.
 * The default folder is Storage under the application base directory. Fetch and PopulateObject
 * read a file, and Save writes one.
 */
using SysaLix.Common;
using Newtonsoft.Json;
using System;
using System.IO;

namespace SysaLix.Service.Storage
{
    public class JsonFileStorage<T>:IObjectStorage<T>
    {
        protected string FolderPath { get; set; }
        protected string ExtName { get; set; }
        public JsonFileStorage(string folder, string extName = ".json")
        {
            FolderPath = folder;
            ExtName = extName;
        }
        public JsonFileStorage():this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Storage"),".json")
        {
        }
        public virtual IActionResult<T> Fetch(string key)
        {
            // The file name is the key plus the extension; for example, folder "Storage" and key
            // "svc1" give "Storage/svc1.json".
            var files = Path.Combine(FolderPath, key + ExtName);
            // A missing file and any read or parse failure both come back as a result built with
            // -1 rather than as an exception.
            if (!File.Exists(files)) return new ActionResult<T>(-1, "File Not Exist");
            try
            {
                return new ActionResult<T>(JsonConvert.DeserializeObject<T>(File.ReadAllText(files)));
            }
            catch (Exception e)
            {
                return new ActionResult<T>(-1, e);
            }
        }

        public virtual IActionResult Save(string key,T data)
        {
            var files = Path.Combine(FolderPath, key + ExtName);
            // The folder is created on first save, so Fetch before any Save finds no file.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            // Unlike Fetch, Save catches nothing, so serialization or write errors propagate; an
            // existing file is overwritten.
            var json = JsonConvert.SerializeObject(data);
            File.WriteAllText(files, json);
            return ActionResult.OK;
        }

        public IActionResult PopulateObject(string key, T obj)
        {
            var files = Path.Combine(FolderPath, key + ExtName);
            if (!File.Exists(files)) return new ActionResult(-1, "File Not Exist");
            // Members present in the JSON overwrite those of obj, and members absent from the file
            // keep their current values; parse errors are not caught.
            JsonConvert.PopulateObject(File.ReadAllText(files), obj);
             
            return ActionResult.OK;
        }

       
    }
}
