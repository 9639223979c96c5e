/*
 * Wraps one Feature as a component-model property. The name comes from the feature, and its
 * category and description become attributes; enum features also get FeatureEnumConverter so they
 * show their allowed strings. Values go straight through Feature.ReadValue and Feature.WriteValue
 * and ignore the component argument, so each descriptor is tied to its own feature whichever
 * object asks.
 */
using System;
using SysaLix.IKapC.ClassLibrary;
using System.ComponentModel;

namespace SysaLix.IKapC.ComponentModel
{
    public class FeaturePropertyDescriptor : PropertyDescriptor
    {
        public override Type ComponentType => typeof(Feature);
        public override bool IsReadOnly => !this.Feature.CanWrite;
        /// <summary>
        /// Enum, string and any unlisted type are exposed as string, which matches ReadValue
        /// returning text for enum and string features.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                switch (Feature.Type)
                {
                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT32:
                        return typeof(int);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT64:
                        return typeof(long);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_FLOAT:
                        return typeof(float);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_DOUBLE:
                        return typeof(double);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_BOOL:
                        return typeof(bool);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM:
                        return typeof(string);

                    case ItkFeatureType.ITKFEATURE_VAL_TYPE_STRING:
                        return typeof(string);

                    default:
                        return typeof(string);
                }
            }
        }

        public Feature Feature { get; }

        public FeaturePropertyDescriptor(Feature feature) : base(feature.Name, GetFeatureAttributes(feature))
        {
            this.Feature = feature;
        }

        public override bool CanResetValue(object component) => false;

        /// <summary>
        /// When ReadValue fails its out value is null, so the caller receives null rather than an
        /// exception.
        /// </summary>
        public override object? GetValue(object? component)
        {
            Feature.ReadValue(out var value);
            return value;
        }

        public override void ResetValue(object? component) { }

        /// <summary>
        /// The success flag from WriteValue is not passed back to the caller.
        /// </summary>
        public override void SetValue(object? component, object value)
        {
            Feature.WriteValue(value);
        }

        public override bool ShouldSerializeValue(object? component)
        {
            return false;
        }

        /// <summary>
        /// This must be static because it builds the attribute array for the base constructor call,
        /// which runs before Feature is assigned.
        /// </summary>
        private static Attribute[] GetFeatureAttributes(Feature feature)
        {
            if (feature.Type == ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM)
            {
                return new Attribute[]
                {
                    new CategoryAttribute(feature.Category),
                    new DescriptionAttribute(feature.Description),
                    new TypeConverterAttribute(typeof(FeatureEnumConverter))
                };
            }

            return new Attribute[]
            {
                new CategoryAttribute(feature.Category),
                new DescriptionAttribute(feature.Description)
            };
        }
    }
}
