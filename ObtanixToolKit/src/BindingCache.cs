/*
 * Keeps a persistent map from view-qualified device network ids to designed device names, so that
 * sessions found online can be matched back to devices of the current online view. Each key is the
 * view name, a dot and the session's network id, so one cache holds bindings for several views
 * while lookups only see the current one. Every mutation raises BindingsChanged, and
 * RestoreBindings raises BindingCreated for each session it can bind. The dictionary is loaded
 * once by the file-name constructor and written back only when Save is called, and both paths
 * report failures through Trace instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;

namespace Obtanix.ToolKit
{
    public class BindingCache : IBindingCache
    {
        public const string FileExtension = ".wbind";
        /// <summary>
        /// Written with each saved file; Open rejects any file whose version is not listed in
        /// _supportedVersions.
        /// </summary>
        private const int FILE_FORMAT_VERSION = 1;
        /// <summary>
        /// Null when built with the default constructor, which makes Save a no-op.
        /// </summary>
        private string _fileName;
        private OnlineView _onlineView;
        private static int[] _supportedVersions = { FILE_FORMAT_VERSION };

        public event Action<DeviceBinding> BindingCreated;
        public event Action BindingsChanged;

        /// <summary>
        /// Keys come from FullDeviceNetworkId: view "Plant" and id "42" give "Plant.42". Values are
        /// the designed device's DefaultName. Open may replace this instance wholesale.
        /// </summary>
        private IDictionary<string, string> _bindings = new Dictionary<string, string>();

        public BindingCache()
        {
        }

        /// <summary>
        /// Loads the file immediately; a missing, empty or unreadable file leaves the cache empty.
        /// </summary>
        public BindingCache(string fileName)
        {
            _fileName = fileName;
            Open();
        }

        /// <summary>
        /// Write-only. Setting it changes ViewName and thus the key prefix used by every later
        /// lookup, while bindings stored under other views stay in the dictionary and are still
        /// saved.
        /// </summary>
        public OnlineView OnlineView
        {
            set { _onlineView = value; }
        }

        public static bool IsSupportedVersion(int formatVersion)
        {
            // With only version 1 listed, 1 returns true and 2 returns false.
            return Array.IndexOf(_supportedVersions, formatVersion) > -1;
        }

        #region IBindingCache Members

        /// <summary>
        /// Look up the device name bound to the specified session's DeviceNetworkId in the current view.
        /// </summary>
        /// <param name="session">The ISession with the DeviceNetworkId to get the device name for.</param>
        /// <returns>The device name for the specified session or string.Empty if no match was found.</returns>
        public string GetDesignedDeviceName(ISession session)
        {
            // A null id returns string.Empty without building a key.
            if ((session.DeviceNetworkId != null) && (_bindings.ContainsKey(FullDeviceNetworkId(session.DeviceNetworkId))))
            {
                return _bindings[FullDeviceNetworkId(session.DeviceNetworkId)];
            }
            
            return string.Empty;
        }

        public string GetNetworkDeviceId(DesignedDeviceApplication toolDevice)
        {
            return GetNetworkDeviceId(toolDevice.Name.DefaultName);
        }

        public string GetNetworkDeviceId(string toolDeviceName)
        {
            // Returns the full view-qualified key rather than the bare network id, so the result
            // is used on _bindings directly and not passed to Remove(string), which would add the
            // prefix a second time. Scans linearly and returns the first match in dictionary
            // order.
            string deviceNetworkId;
            foreach (KeyValuePair<string, string> kv in _bindings)
            {
                // The prefix test includes the separator, so a view named "View1" does not match
                // keys of "View10".
                if (kv.Value.Equals(toolDeviceName) && ContainsCurrentView(kv.Key))
                {
                    deviceNetworkId = kv.Key;
                    return deviceNetworkId;
                }
            }

            return string.Empty;
        }

        public void Add(DeviceBinding binding)
        {
            // Drops any earlier binding of this device in the current view and any binding of this
            // session's id, so Dictionary.Add does not throw on an existing key. Each Remove also
            // raises BindingsChanged, so one Add raises it three times.
            Remove(binding.DesignedDevice);
            Remove(binding.Session);
            
            _bindings.Add(FullDeviceNetworkId(binding.Session.DeviceNetworkId), binding.DesignedDevice.Name.DefaultName);
            SignalBindingsChanged();
        }

        public bool Remove(ISession session)
        {
            return Remove(session.DeviceNetworkId);
        }

        public bool Remove(string deviceNetworkId)
        {
            // BindingsChanged fires even when nothing was removed.
            bool result = _bindings.Remove(FullDeviceNetworkId(deviceNetworkId));
            SignalBindingsChanged();
            return result;
        }

        public bool Remove(DesignedDeviceApplication toolDevice)
        {
            string deviceNetworkId = GetNetworkDeviceId(toolDevice);
            // The key from GetNetworkDeviceId is already view-qualified, so it is removed as is;
            // an unbound device gives false.
            bool result = !string.IsNullOrEmpty(deviceNetworkId) && _bindings.Remove(deviceNetworkId);
            SignalBindingsChanged();
            return result;
        }

        public bool Rename(string oldName, DesignedDeviceApplication toolDevice)
        {
            // Finds the key by the old name, then stores the device's current DefaultName under
            // that same key; returns false without any event when the old name is not bound in the
            // current view.
            var deviceNetworkId = GetNetworkDeviceId(oldName);
            if (string.IsNullOrEmpty(deviceNetworkId))
                return false;
            
            if (!_bindings.Remove(deviceNetworkId))
                return false;

            _bindings.Add(deviceNetworkId, toolDevice.Name.DefaultName);
            SignalBindingsChanged();
            
            return true;
        }

        public void Save()
        {
            if (_fileName == null)
                return;
            Stream toStream = null;
            try
            {
                // Any exception from creating or writing the stream is written to Trace and
                // swallowed.
                toStream = CreateStream();
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(toStream, _bindings);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error writing bindings file. " + ex.Message);
            }
            finally
            {
                if (toStream != null)
                    toStream.Close();
            }
        }

        /// <summary>
        /// Restores the device bindings between the supplied sessions
        /// and the devices in the Device Instances folder
        /// of the currently open solution.
        /// </summary>
        /// <param name="sessions">The sessions that need to be rebound to the devices in the currently open solution.</param>
        /// <returns>True if the bindings were restored successfully, otherwise false.</returns>
        public bool RestoreBindings(ISession[] sessions)
        {
            // Stays true for an empty array, or when every session that has a SID document gets a
            // binding; sessions without one never make it false.
            bool result = true;

            foreach (ISession session in sessions)
            {
                // Sessions may exist before their SID documents are available;
                // such sessions are skipped.
                if (session.SidDocument != null)
                {
                    DeviceBinding existingToolDeviceBinding = FindBinding(session);

                    if (existingToolDeviceBinding != null)
                    {
                        SignalBindingCreated(existingToolDeviceBinding);
                    }
                    else
                    {
                        // Fallback lookup of the stored name. With no online view, or no device
                        // matching that name, the session counts as unbound and the result becomes
                        // false.
                        DeviceName name = _onlineView != null ? _onlineView.GetDeviceName(GetDesignedDeviceName(session)) : null;

                        if (_onlineView != null && name != null)
                        {
                            DeviceBinding newToolDeviceBinding =
                                new DeviceBinding(session, _onlineView.DeviceApplications[name]);

                            SignalBindingCreated(newToolDeviceBinding);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        private Stream CreateStream()
        {
            // FileMode.Create truncates or creates the file; FormattedStream is given the Bindings
            // format type and FILE_FORMAT_VERSION that Open checks when reading.
            FileStream underlyingStream = new FileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            return new FormattedStream(underlyingStream, FormattedStream.FormatTypes.Bindings,
                                       FILE_FORMAT_VERSION);
        }

        private void Open()
        {
            // No file leaves the empty dictionary from the field initializer.
            if (!File.Exists(_fileName)) return;

            FormattedStream fromStream = null;
            try
            {
                FileStream underlyingStream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                fromStream = new FormattedStream(underlyingStream);

                // A stream already at its end holds no dictionary, so it is closed and the cache
                // stays empty rather than Deserialize throwing.
                if (fromStream.Position == fromStream.Length)
                {
                    fromStream.Close();
                    return;
                }

                BinaryFormatter bin = new BinaryFormatter();
                // The binder limits which types the payload may name; any other type throws
                // SerializationException, which is caught below.
                bin.Binder = new BindingsSerializationBinder();
                if (fromStream.FormatType != FormattedStream.FormatTypes.Bindings)
                    throw new FormatException("Unable to read bindings file. Unsupported file type.");

                if (!BindingCache.IsSupportedVersion(fromStream.Version))
                    throw new FormatException("Unsupported bindings file version: " +
                        fromStream.Version + ".");

                _bindings = (Dictionary<string, string>)bin.Deserialize(fromStream);
            }
            catch (Exception ex)
            {
                // Any failure, including the FormatExceptions above, is traced and leaves the
                // empty dictionary in place.
                System.Diagnostics.Trace.WriteLine("Error reading bindings file. " + ex.Message);
            }
            finally
            {
                if (fromStream != null)
                    fromStream.Close();
            }
        }

        public DeviceBinding FindBinding(ISession session)
        {
            // get the device name associated with the session's device id, if it exists
            if (_onlineView != null && _bindings.Keys.Contains(FullDeviceNetworkId(session.DeviceNetworkId)))
            {
                DeviceName name = _onlineView.GetDeviceName(_bindings[FullDeviceNetworkId(session.DeviceNetworkId)]);
                // No binding is returned if the stored name no longer matches a device in the view.
                if (name == null)
                    return null;
                return new DeviceBinding(session, _onlineView.DeviceApplications[name]);
            }

            return null;
        }

        private string FullDeviceNetworkId(string deviceNetworkId)
        {
            // With no online view ViewName is empty, so id "42" becomes ".42".
            return ViewName + '.' + deviceNetworkId;
        }

        private bool ContainsCurrentView(string fullDeviceNetworkId)
        {
            return fullDeviceNetworkId.StartsWith(ViewName + '.');
        }

        private string ViewName
        {
            get
            {
                if (_onlineView == null)
                    return string.Empty;

                return _onlineView.Name.DefaultText;
            }
        }

        private void SignalBindingCreated(DeviceBinding binding)
        {
            // Raises BindingCreated, then BindingsChanged, once for each bound session.
            if (BindingCreated != null)
                BindingCreated(binding);

            SignalBindingsChanged();
        }

        private void SignalBindingsChanged()
        {
            if (BindingsChanged != null)
                BindingsChanged();
        }

        /// <summary>
        /// Consulted by Open for every type named in the file; a type is accepted only when both
        /// its full name and its assembly's full name match an entry of AllowedTypes.
        /// </summary>
        private sealed class BindingsSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Covers the dictionary, its serialized key/value pairs and the default string
            /// comparer type it carries.
            /// </summary>
            private static readonly Type[] AllowedTypes =
            {
                typeof(Dictionary<string, string>),
                typeof(KeyValuePair<string, string>),
                typeof(KeyValuePair<string, string>[]),
                EqualityComparer<string>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type allowedType in AllowedTypes)
                {
                    if (allowedType.FullName == typeName && allowedType.Assembly.FullName == assemblyName)
                        return allowedType;
                }

                throw new SerializationException("Unexpected type in bindings file: " + typeName);
            }
        }
    }
}
