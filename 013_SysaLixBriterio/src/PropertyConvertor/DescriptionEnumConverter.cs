namespace SysaLix.Briterio.PropertyConvertor
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Shows an enum's values in a property grid by their [Description] text (the name where a value has
    /// none) and reads them back from that text.
    /// </summary>
    public class DescriptionEnumConverter : EnumConverter
    {
        public DescriptionEnumConverter(Type type) : base(type)
        {
        }

        private string Describe(object value)
        {
            var name = Enum.GetName(EnumType, value);
            var field = name == null ? null : EnumType.GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name ?? value?.ToString();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            => destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value)
                ? Describe(value)
                : base.ConvertTo(context, culture, value, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
                foreach (var item in Enum.GetValues(EnumType))
                    if (Describe(item) == text) return item;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
