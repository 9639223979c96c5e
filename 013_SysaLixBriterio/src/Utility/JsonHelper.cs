/*
 * Uses Newtonsoft.Json to deep-copy objects by serializing and then deserializing, to copy members
 * between objects, and to load and save JSON files. The file methods catch every exception and
 * return an ActionResultValue instead: code -1 when the file is missing and -99 when reading or
 * parsing throws. Callers therefore check the result rather than catching.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using SysaLix.Common;

namespace SysaLix.Briterio.Utility
{
    public static class JsonHelper
    {
        /// <summary>
        /// Deserializes as the runtime type, so a derived instance typed as T is cloned as the
        /// derived type; a null obj throws at GetType.
        /// </summary>
        public static T JsonClone<T>(this T obj) where T : class, new()
            => (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), obj.GetType());
        public static object JsonClone(this object obj)
            => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), obj.GetType());

        /// <summary>
        /// Converts through JSON into another type, so members are matched by name between the two
        /// types.
        /// </summary>
        public static object JsonClone(this object obj, Type type)
            => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), type);

        /// <summary>
        /// Members serialized from target overwrite same-named members of obj; members missing from
        /// target keep their current values.
        /// </summary>
        public static void JsonPopulateObjectFrom<T>(this T obj, object target)
        {
            string jsonText = JsonConvert.SerializeObject(target);
            JsonConvert.PopulateObject(jsonText, obj);
        }

        /// <summary>
        /// A file containing JSON null gives a success result that carries a null value.
        /// </summary>
        public static ActionResultValue<T> FromJsonFile<T>(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return ActionResultValue<T>.CreateFault(-1, $"文件不存在[{filePath}]");
                string jsonText = File.ReadAllText(filePath);
                var obj = JsonConvert.DeserializeObject<T>(jsonText);
                return new ActionResultValue<T>(obj);
            }
            catch (Exception ex)
            {
                return new ActionResultValue<T>(-99, ex.Message, ex);
            }
        }

        /// <summary>
        /// obj stays default on any failure, including a missing file.
        /// </summary>
        public static ActionResultValue LoadFromJsonFile<T>(string filePath, out T obj)
        {
            obj = default;
            try
            {
                if (!File.Exists(filePath))
                    return ActionResultValue.CreateFault(-1, $"文件不存在[{filePath}]");
                string jsonText = File.ReadAllText(filePath);
                obj = JsonConvert.DeserializeObject<T>(jsonText);
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                return new ActionResultValue(-99, ex.Message, ex);
            }
        }

        /// <summary>
        /// Fills an existing instance, so members absent from the file keep their values; if
        /// parsing throws partway through, obj may be partly filled.
        /// </summary>
        public static ActionResultValue FromJsonFile<T>(string filePath, T obj) where T : class
        {
            try
            {
                if (!File.Exists(filePath))
                    return ActionResultValue.CreateFault(-1, $"文件不存在[{filePath}]");
                string jsonText = File.ReadAllText(filePath);
                JsonConvert.PopulateObject(jsonText, obj);
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                return new ActionResultValue(-99, ex.Message, ex);
            }
        }

        /// <summary>
        /// Overwrites the file with compact JSON; any failure returns code -1, the same code the
        /// loaders use for a missing file.
        /// </summary>
        public static ActionResultValue SerializeToFile(this object obj, string filePath)
        {
            try
            {
                File.WriteAllText(filePath, JsonConvert.SerializeObject(obj));
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                return ActionResultValue.CreateFault(-1, ex);
            }
        }
    }
}
