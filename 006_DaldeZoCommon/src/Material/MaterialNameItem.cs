/*
 * Record of a material and layer pair with fixed names and a settable last write time. It takes
 * part in .NET ISerializable serialization through GetObjectData and a private deserialization
 * constructor that use the same four keys.
 */
using System;
using System.Runtime.Serialization;

namespace DaldeZo.Common.Material
{
    [Serializable()]
    public sealed class MaterialNameItem : ISerializable
    {
        /// <summary>
        /// FullName is read back as stored rather than rebuilt from Name and Layer, so it matches
        /// whatever was written.
        /// </summary>
        private MaterialNameItem(SerializationInfo info, StreamingContext context)
        {
            this.FullName = (string)info.GetValue("FullName", typeof(string));
            this.Name = (string)info.GetValue("Name", typeof(string));
            this.Layer = (string)info.GetValue("Layer", typeof(string));

            this.LastWriteTime = (DateTime)info.GetValue("LastWriteTime", typeof(DateTime));
        }

        public MaterialNameItem(string name, string layer, DateTime lastWriteTime)
        {
            this.Name = name;
            this.Layer = layer;
            // This uses the same "name/layer" form as MaterialConfigData.FullName, so "A1" and
            // "L2" give "A1/L2".
            this.FullName = name + "/" + layer;
            this.LastWriteTime = lastWriteTime;
        }
        public string FullName { get; }
        public string Layer { get; }

        public DateTime LastWriteTime { get; set; }

        public string Name { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Naming this same type makes deserialization come back through the private
            // constructor above.
            info.SetType(typeof(MaterialNameItem));

            info.AddValue("Name", this.Name);
            info.AddValue("FullName", this.FullName);
            info.AddValue("Layer", this.Layer);
            info.AddValue("LastWriteTime", this.LastWriteTime);
        }
    }
}
