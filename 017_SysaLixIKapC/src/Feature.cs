/*
 * Binds to one named feature of an opened device and exposes its metadata and value. Init must run
 * first: it allocates the native feature handle and fills in the type, access mode, range text,
 * enum choices, category, display name and description. Until then, Type keeps its default value.
 * ReadValue and WriteValue switch on Type to choose the matching typed native getter or setter,
 * and pass values as boxed objects. Dispose releases the native feature handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SysaLix.Common;
using SysaLix.IKapC.ClassLibrary;
using System.Text;

namespace SysaLix.IKapC
{
    [DebuggerDisplay("{Name}")]
    public sealed class Feature : IDisposable
    {
        /// <summary>
        /// Handle of the owning device, used to allocate this feature and to read enum entries by
        /// name.
        /// </summary>
        private readonly IntPtr _handle;
        /// <summary>
        /// Native feature handle filled by ItkDevAllocFeature in Init and released in Dispose;
        /// every typed get and set goes through it.
        /// </summary>
        private IntPtr _featureDataHandle = IntPtr.Zero;

        public ItkFeatureType Type { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Category { get; private set; }
        public string Description { get; private set; }
        public string RangeDescription { get; private set; }

        /// <summary>
        /// Stays empty unless Init finds an enum feature.
        /// </summary>
        private string[] _enumValues = Array.Empty<string>();
        public IReadOnlyList<string> EnumValues => _enumValues;

        public ItkFeatureAccessMode AccessMode { get; private set; }
        /// <summary>
        /// A feature reporting any other access mode is neither readable nor writable.
        /// </summary>
        public bool CanRead => this.AccessMode == ItkFeatureAccessMode.ITKFEATURE_VAL_ACCESS_MODE_RO ||
                               this.AccessMode == ItkFeatureAccessMode.ITKFEATURE_VAL_ACCESS_MODE_RW;
        public bool CanWrite => this.AccessMode == ItkFeatureAccessMode.ITKFEATURE_VAL_ACCESS_MODE_WO ||
                                this.AccessMode == ItkFeatureAccessMode.ITKFEATURE_VAL_ACCESS_MODE_RW;

        public bool IsCommand => this.Type == ItkFeatureType.ITKFEATURE_VAL_TYPE_COMMAND;

        internal Feature(IntPtr handle, string name)
        {
            _handle = handle;
            this.Name = name;
        }

        /// <summary>
        /// Each native call returns 0 on success. The first non-zero status ends Init with a fault
        /// naming that call; properties read before it stay set and the rest keep their defaults.
        /// </summary>
        internal ActionResultValue Init()
        {
            var status = IKapCLib.ItkDevAllocFeature(_handle, this.Name, ref _featureDataHandle);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkDevAllocFeature Error");

            uint intValue = 0;
            status = IKapCLib.ItkFeatureGetType(_featureDataHandle, ref intValue);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkFeatureGetType Error");
            this.Type = (ItkFeatureType)intValue;

            status = IKapCLib.ItkFeatureGetAccessMode(_featureDataHandle, ref intValue);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkFeatureGetAccessMode Error");
            this.AccessMode = (ItkFeatureAccessMode)intValue;

            // One 512-character buffer serves every string query below. stringLength is set to the
            // buffer capacity before each call because the call takes it by reference and
            // overwrites it.
            var stringBuilder = new StringBuilder(512);
            uint stringLength;
            // Only INT32, INT64, DOUBLE and ENUM features get extra data here; every other type
            // leaves RangeDescription null and EnumValues empty.
            switch (Type)
            {
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT32:
                    var max = 0;
                    var min = 0;
                    status = IKapCLib.ItkFeatureGetInt32Max(_featureDataHandle, ref max);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetInt32Max Error");
                    status = IKapCLib.ItkFeatureGetInt32Min(_featureDataHandle, ref min);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetInt32Min Error");
                    // The text puts the maximum first, e.g. a max of 4096 and a min of 16 give
                    // "4096 - 16".
                    this.RangeDescription = $"{max} - {min}";
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT64:
                    var max64 = 0L;
                    var min64 = 0L;
                    status = IKapCLib.ItkFeatureGetInt64Max(_featureDataHandle, ref max64);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetInt64Max Error");
                    status = IKapCLib.ItkFeatureGetInt64Min(_featureDataHandle, ref min64);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetInt64Min Error");
                    this.RangeDescription = $"{max64} - {min64}";
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_DOUBLE:
                    var maxD = 0d;
                    var minD = 0d;
                    status = IKapCLib.ItkFeatureGetDoubleMax(_featureDataHandle, ref maxD);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetDoubleMax Error");
                    status = IKapCLib.ItkFeatureGetDoubleMin(_featureDataHandle, ref minD);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkFeatureGetDoubleMin Error");
                    this.RangeDescription = $"{maxD} - {minD}";
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM:
                    // Enum entries are fetched through the device handle by feature name and
                    // position, not through the feature handle.
                    uint count = 0;
                    status = IKapCLib.ItkDevGetEnumCount(_handle, this.Name, ref count);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkDevGetEnumCount Error");
                    _enumValues = new string[count];
                    for (var time = 0u; time < count; time++)
                    {
                        stringLength = (uint)stringBuilder.Capacity;
                        status = IKapCLib.ItkDevGetEnumString(_handle, this.Name, time, stringBuilder, ref stringLength);
                        if (status != 0)
                            return ActionResultValue.CreateFault((int)status, "ItkDevGetEnumString Error");
                        // The last of the reported characters is dropped, e.g. a reported length
                        // of 6 keeps the first 5.
                        _enumValues[time] = stringBuilder.ToString(0, (int)stringLength - 1);
                    }
                    break;
            }

            // These three string queries run for every type, after any type-specific step, and
            // trim their results the same way.
            stringLength = (uint)stringBuilder.Capacity;
            status = IKapCLib.ItkFeatureGetCategory(_featureDataHandle, stringBuilder, ref stringLength);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkFeatureGetCategory Error");
            this.Category = stringBuilder.ToString(0, (int)stringLength - 1);

            stringLength = (uint)stringBuilder.Capacity;
            status = IKapCLib.ItkFeatureGetDisplayName(_featureDataHandle, stringBuilder, ref stringLength);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkFeatureGetDisplayName Error");
            this.DisplayName = stringBuilder.ToString(0, (int)stringLength - 1);

            stringLength = (uint)stringBuilder.Capacity;
            status = IKapCLib.ItkFeatureGetDescription(_featureDataHandle, stringBuilder, ref stringLength);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkFeatureGetDescription Error");
            this.Description = stringBuilder.ToString(0, (int)stringLength - 1);
            return ActionResultValue.OK;
        }

        /// <summary>
        /// Returns false with value null when the type has no case here or the native getter fails.
        /// On success, value holds a boxed int, long, double or bool, or the text form for enum and
        /// string features.
        /// </summary>
        public bool ReadValue(out object value)
        {
            value = default;
            switch (Type)
            {
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT32:
                    var intValue = 0;
                    var status = IKapCLib.ItkFeatureGetInt32(_featureDataHandle, ref intValue);
                    if (status == 0)
                    {
                        value = intValue;
                        return true;
                    }
                    return false;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT64:
                    var intValue64 = 0L;
                    var status64 = IKapCLib.ItkFeatureGetInt64(_featureDataHandle, ref intValue64);
                    if (status64 == 0)
                    {
                        value = intValue64;
                        return true;
                    }
                    return false;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_DOUBLE:
                    var doubleValue = 0d;
                    var statusDouble = IKapCLib.ItkFeatureGetDouble(_featureDataHandle, ref doubleValue);
                    if (statusDouble == 0)
                    {
                        value = doubleValue;
                        return true;
                    }
                    return false;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_BOOL:
                    var boolValue = false;
                    var statusBool = IKapCLib.ItkFeatureGetBool(_featureDataHandle, ref boolValue);
                    if (statusBool == 0)
                    {
                        value = boolValue;
                        return true;
                    }
                    return false;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM:
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_STRING:
                    // Enum and string features are both read as text through ItkFeatureToString,
                    // using a fresh 512-character buffer trimmed by one character like the strings
                    // in Init.
                    uint stringLength = 512;
                    var stringValue = new StringBuilder((int)stringLength);
                    var statusString = IKapCLib.ItkFeatureToString(_featureDataHandle, stringValue, ref stringLength);
                    if (statusString == 0)
                    {
                        value = stringValue.ToString(0, (int)stringLength - 1);
                        return true;
                    }
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// value must already be boxed as the exact type for Type, e.g. an INT64 feature needs a
        /// boxed long; a boxed int there makes the unboxing cast throw InvalidCastException instead
        /// of returning false.
        /// </summary>
        public bool WriteValue(object value)
        {
            uint status = 0;
            switch (Type)
            {
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT32:
                    status = IKapCLib.ItkFeatureSetInt32(_featureDataHandle, (int)value);
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_INT64:
                    status = IKapCLib.ItkFeatureSetInt64(_featureDataHandle, (long)value);
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_DOUBLE:
                    status = IKapCLib.ItkFeatureSetDouble(_featureDataHandle, (double)value);
                    break;

                case ItkFeatureType.ITKFEATURE_VAL_TYPE_BOOL:
                    status = IKapCLib.ItkFeatureSetBool(_featureDataHandle, (bool)value);
                    break;

                // Enum features are written by their string name, which matches what ReadValue
                // returns and what FeatureEnumConverter lists.
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_ENUM:
                case ItkFeatureType.ITKFEATURE_VAL_TYPE_STRING:
                    status = IKapCLib.ItkFeatureFromString(_featureDataHandle, (string)value);
                    break;

                // Types without a setter here, such as commands, report failure without any native
                // call.
                default:
                    return false;
            }
            return status == 0;
        }

        public void Dispose()
        {
            // The native status of the release is discarded.
            _ = IKapCLib.ItkDevFreeFeature(_featureDataHandle);
        }
    }
}
