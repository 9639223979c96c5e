/*
 * Base for configuration objects that fill themselves from, and save themselves to, an object
 * storage under a key that is the concrete runtime type's simple name unless GetKeyName is
 * overridden.
 */
using SysaLix.Common;
using SysaLix.Service.Storage;

namespace SysaLix.Service
{
    public class ConfigDataBase : IConfigData
    {
        private readonly string _keyName;

        protected ConfigDataBase()
        {
            _keyName = this.GetType().Name;
        }

        public virtual string GetKeyName() => _keyName;

        public virtual IActionResult Load(IObjectStorage storage)
        {
            // Populates this existing instance rather than producing a new one.
            return storage.PopulateObject(GetKeyName(), this);
        }

        public IActionResult Save(IObjectStorage storage)
        {
            return storage.Save(GetKeyName(), this);
        }
    }

}
