using System.Configuration;

namespace SysaLix.EasyCanvas
{
    public class ConfigSection: ConfigurationSection
    {
        /// <summary>
        /// IsRequired makes configuration loading throw if the attribute is absent, even though a
        /// default exists.
        /// </summary>
        [ConfigurationProperty("RenderProvider", DefaultValue = "Auto", IsRequired = true)]
        public string RenderProvider
        {
            get
            {
                // Returns "Auto" when the attribute was not set.
                return (string)this["RenderProvider"];
            }
            set
            {
                this["RenderProvider"] = value;
            }
        }
    }
}
