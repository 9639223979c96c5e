/*
 * Data record of one configured dependency, matched to a slot by DependentId and resolved to a
 * service through ServiceId, with display names alongside.
 */
using System.Xml.Serialization;

namespace SysaLix.Service
{
    public class DependencyConfigData
    {
        public string DependentId { get; set; }
        public string DependentName { get; set; }
        public string ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string DependentDescription { get; set; }
    }
}
