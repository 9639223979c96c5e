/*
 * Wraps one device found by the factory's enumeration, addressed by its index. Open asks the
 * native layer for a device handle and then runs Init. Init lists every feature by name, creates
 * and initialises a Feature for each, indexes them by name, and reads the serial number and model
 * name when those features exist. Close releases the handle and clears the init flag, so the next
 * Open scans the features again. Dispose is Close with its result ignored.
 */
using System;
using System.Collections.Generic;
using SysaLix.Common;
using SysaLix.IKapC.ClassLibrary;
using System.Text;

namespace SysaLix.IKapC
{
    /// <summary>
    /// A camera is open between Open and Close. Features are discovered on each successful
    /// Open.
    /// </summary>
    public sealed class KapCamera : IDisposable
    {
        private readonly object _initLockObj = new();
        /// <summary>
        /// Set only after a complete feature scan; Close resets it.
        /// </summary>
        private bool _isInit;

        private readonly uint _index;
        private IntPtr _handle = IntPtr.Zero;
        private readonly Dictionary<string, Feature> _featureDic = new();

        /// <summary>
        /// Null until the first successful scan, so Features returns null before Open.
        /// </summary>
        private Feature[] _features;
        public IReadOnlyList<Feature> Features => _features;
        public IReadOnlyDictionary<string, Feature> FeatureDic => _featureDic;

        public string SerialNumber { get; private set; }
        public string DeviceModelName { get; private set; }

        internal KapCamera(CameraInfo info)
        {
            _index = info.Index;
        }

        private ActionResultValue Init()
        {
            if (_isInit)
                return ActionResultValue.OK;

            // The lock is per camera, and the second check means concurrent Open calls scan the
            // features only once.
            lock (_initLockObj)
            {
                if (_isInit)
                    return ActionResultValue.OK;

                try
                {
                    uint count = 0;
                    var status = IKapCLib.ItkDevGetFeatureCount(_handle, ref count);
                    if (status != 0)
                        return ActionResultValue.CreateFault((int)status, "ItkDevGetFeatureCount Error");

                    _features = new Feature[count];
                    // The dictionary is cleared so a rescan after Close starts from an empty name
                    // index.
                    _featureDic.Clear();
                    uint length = 128;
                    var featureName = new StringBuilder((int)length);
                    for (var time = 0u; time < count; time++)
                    {
                        // The name buffer holds 128 characters; length is reset each round because
                        // the call takes it by reference and overwrites it.
                        length = 128;
                        featureName.Clear();
                        var deviceFeatureStatus = (ItkStatusErrorId)IKapCLib.ItkDevGetFeatureName(_handle, time, featureName, ref length);
                        if ((uint)deviceFeatureStatus != 0)
                            return ActionResultValue.CreateFault((int)deviceFeatureStatus, "ItkDevGetFeatureName Error");

                        _features[time] = new Feature(_handle, featureName.ToString());
                        _features[time].Init();
                        // Add throws on a repeated name; the catch below turns that into a -999
                        // fault and leaves _isInit false.
                        _featureDic.Add(_features[time].Name, _features[time]);
                    }

                    // SerialNumber and DeviceModelName stay null when their feature is absent or
                    // unreadable. A non-string value would make the cast throw, which ends in the
                    // -999 fault below.
                    if (_featureDic.TryGetValue("DeviceSerialNumber", out var serialNumberFeature) &&
                        serialNumberFeature.ReadValue(out var value))
                    {
                        this.SerialNumber = (string)value;
                    }

                    if (_featureDic.TryGetValue("DeviceModelName", out var deviceModelName) &&
                        deviceModelName.ReadValue(out var value1))
                    {
                        this.DeviceModelName = (string)value1;
                    }

                    _isInit = true;
                    return ActionResultValue.OK;
                }
                catch (Exception ex)
                {
                    return ActionResultValue.CreateFault(-999, ex);
                }
            }
        }

        public ActionResultValue Open()
        {
            // The device handle is written straight into _handle, which Init, the features and
            // Close then use.
            var status = IKapCLib.ItkDevOpen(_index,
                1,
                ref _handle);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkDevOpen Error");

            return Init();
        }

        public ActionResultValue Close()
        {
            var status = IKapCLib.ItkDevClose(_handle);
            if (status != 0)
                return ActionResultValue.CreateFault((int)status, "ItkDevClose Error");
            // A failed close keeps _isInit set, so a later Open skips the scan and reuses the
            // existing feature list.
            _isInit = false;
            return ActionResultValue.OK;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
