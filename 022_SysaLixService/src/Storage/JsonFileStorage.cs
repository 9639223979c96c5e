/*
 * Stores objects as JSON files through Newtonsoft.Json, one file per key in a folder, with the
 * type chosen per call. The default folder is Storage under the application base directory. Reads
 * report a missing file as a failed result, and Save creates the folder as needed.
 */
using SysaLix.Common;
using Newtonsoft.Json;
using System;
using System.IO;

namespace SysaLix.Service.Storage
{
    public class JsonFileStorage:IObjectStorage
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
        public virtual IActionResult<T> Fetch<T>(string key)
        {
            // Example: folder "Storage", key "svc1" and extension ".json" give the path
            // "Storage/svc1.json".
            var files = Path.Combine(FolderPath, key + ExtName);
            // A missing file is returned as a result built with -1, and the catch below turns read
            // or parse errors into the same kind of result.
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

        /// <summary>
        /// Deserializes into a Type known only at run time. This method is not virtual and does not
        /// call Fetch&lt;T&gt;, so an override of Fetch&lt;T&gt; leaves it unchanged.
        /// </summary>
        public IActionResult<object> Fetch(string key, Type type)
        {
            var files = Path.Combine(FolderPath, key + ExtName);
            if (!File.Exists(files)) return new ActionResult<object>(-1, "File Not Exist");
            try
            {
                // The object comes back boxed as object; callers cast it to the requested type.
                return new ActionResult<object>(JsonConvert.DeserializeObject(File.ReadAllText(files), type));
            }
            catch (Exception e)
            {
                return new ActionResult<object>(-1, e);
            }
        }

        public virtual IActionResult Save<T>(string key, T data)
        {
            var files = Path.Combine(FolderPath, key + ExtName);
            // The folder is created only here, so reads before the first save report a missing
            // file.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            // Nothing here is caught: serialization or write failures propagate as exceptions, and
            // an existing file for the key is overwritten.
            var json = JsonConvert.SerializeObject(data);
            File.WriteAllText(files, json);
            return ActionResult.OK;
        }

        /// <summary>
        /// Not virtual, unlike Fetch&lt;T&gt; and Save&lt;T&gt;, so subclasses cannot change how
        /// existing objects are filled.
        /// </summary>
        public IActionResult PopulateObject(string key, object obj)
        {
            var files = Path.Combine(FolderPath, key + ExtName);
            if (!File.Exists(files)) return new ActionResult(-1, "File Not Exist");
            // JSON members overwrite the matching members of obj and others keep their values; a
            // parse error propagates instead of returning a failed result.
            JsonConvert.PopulateObject(File.ReadAllText(files), obj);
             
            return ActionResult.OK;
        }
    }
}
