/*
 * Presents a fixed list of camera features to System.ComponentModel consumers as if they were the
 * properties of one object, so tools that browse properties through TypeDescriptor can show and
 * edit them. The adapter reports no events, editor, converter or class attributes of its own. Its
 * only real content is a lazily built, cached PropertyDescriptorCollection with one
 * FeaturePropertyDescriptor per readable, non-command feature. Each descriptor reads and writes
 * its own Feature directly, so the owner returned by GetPropertyOwner does not change the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SysaLix.IKapC.ComponentModel
{
    public sealed class CameraPropertyAdapter : ICustomTypeDescriptor
    {
        /// <summary>
        /// Snapshot of the features taken at construction; later changes to the source sequence are
        /// not seen.
        /// </summary>
        private readonly Feature[] _features;
        private PropertyDescriptorCollection? _propertyDescriptorCollection;
        private AttributeCollection? _attributeCollection;

        public CameraPropertyAdapter(IEnumerable<Feature> features)
        {
            // A null sequence gives an adapter with no properties rather than an exception.
            _features = features?.ToArray() ?? Array.Empty<Feature>();
        }

        public AttributeCollection GetAttributes() => _attributeCollection ??= new(Array.Empty<Attribute>());
        public string GetClassName() => "CameraPropertyAdapter";
        public string GetComponentName() => "CameraPropertyAdapter";
        public TypeConverter? GetConverter() => null;
        public EventDescriptor? GetDefaultEvent() => null;
        public PropertyDescriptor? GetDefaultProperty() => null;
        public object? GetEditor(Type editorBaseType) => null;

        public EventDescriptorCollection GetEvents()
        {
            return new EventDescriptorCollection(Array.Empty<EventDescriptor>(), true);
        }

        public EventDescriptorCollection GetEvents(Attribute[]? attributes)
        {
            return new EventDescriptorCollection(Array.Empty<EventDescriptor>(), true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            if (_propertyDescriptorCollection != null)
                return _propertyDescriptorCollection;

            // The array is sized for every feature and trimmed afterwards, e.g. 10 features of
            // which 2 are commands and 1 is write-only leave 7 descriptors.
            var count = 0;
            var descriptors = new PropertyDescriptor[_features.Length];
            foreach (var feature in _features)
            {
                if (!feature.CanRead) continue;
                if (feature.IsCommand) continue;

                descriptors[count] = new FeaturePropertyDescriptor(feature);
                count++;
            }
            Array.Resize(ref descriptors, count);
            return _propertyDescriptorCollection = new PropertyDescriptorCollection(descriptors);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
        {
            // The attributes argument is not used for filtering. Both overloads fill and return
            // the same cached collection.
            if (_propertyDescriptorCollection != null)
                return _propertyDescriptorCollection;

            var count = 0;
            var descriptors = new PropertyDescriptor[_features.Length];
            foreach (var feature in _features)
            {
                if (!feature.CanRead) continue;
                if (feature.IsCommand) continue;

                descriptors[count] = new FeaturePropertyDescriptor(feature);
                count++;
            }
            Array.Resize(ref descriptors, count);
            return _propertyDescriptorCollection = new PropertyDescriptorCollection(descriptors);
        }

        public object? GetPropertyOwner(PropertyDescriptor? pd)
        {
            return this;
        }
    }
}
