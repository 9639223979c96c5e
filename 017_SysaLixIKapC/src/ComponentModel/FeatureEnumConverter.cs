/*
 * Gives enum features a fixed list of their allowed strings in component-model editors. Standard
 * values are reported only when the context's descriptor is a FeaturePropertyDescriptor for an
 * enum feature, and the list is marked exclusive.
 */
using System.Linq;
using SysaLix.IKapC.ClassLibrary;
using System.ComponentModel;

namespace SysaLix.IKapC.ComponentModel
{
    public class FeatureEnumConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
        {
            return context?.PropertyDescriptor is FeaturePropertyDescriptor feature && 
                   feature.Feature.Type == ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
        {
            return true;
        }

        private StandardValuesCollection? _empty;
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
        {
            // Without such a descriptor, an empty collection is returned; it is built once and
            // reused.
            if (context?.PropertyDescriptor is not FeaturePropertyDescriptor feature)
                return _empty ??= new StandardValuesCollection(null);

            return new StandardValuesCollection(feature.Feature.EnumValues.ToArray());
        }
    }
}
