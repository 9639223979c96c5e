namespace SysaLix.Briterio.Storage
{
    /// <summary>
    /// The programs' object storage: one JSON file per key in a folder. It is the JSON storage of
    /// SysaLix.Service.Storage under the namespace the programs import.
    /// </summary>
    public class JsonFileStorage : SysaLix.Service.Storage.JsonFileStorage
    {
        public JsonFileStorage(string folder, string extName = ".json") : base(folder, extName)
        {
        }
    }
}
