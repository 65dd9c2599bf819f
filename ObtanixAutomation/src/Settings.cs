using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    /// <summary>
    /// Defines an interface that allows for accessing a settings file to retrieve 
    /// AddressValuePairs or set individual settings.
    /// </summary>
    /// <remarks>Creates a new Settings object.
    /// </remarks>
    /// <param name="sidDocument">The SID document used to validate the settings file and 
    /// provide the mapping from settings to AddressValuePairs.</param>
    public class Settings : IDisposable, SettingsConversion.ISettingsWrite1
    {
        /// <summary>
        /// Shown as the tray icon tooltip, so it identifies this automation instance while a
        /// settings file is held open.
        /// </summary>
        internal const string Text = "ToolKit Automation - Creating Settings File";

        /// <summary>
        /// Builds a new, empty settings file for the given SID, limited to the given groups; an
        /// empty group list comes from CreateSettings when no group names are passed.
        /// </summary>
        internal Settings(ISidDocument sidDocument, ICollection<GroupDescriptor> groups)
        {

            // The tray icon is created before anything else, so it exists even when the
            // SettingsFile construction below throws.
            SetupNotifyIcon();

            _sidDocument = sidDocument;
            _settingsFile = new SettingsFile(_sidDocument, groups);
        }

        /// <summary>
        /// Creates a new Settings object from a file path.
        /// </summary>
        /// <param name="filePath">The path to the settings file.</param>
        /// <param name="sidDocument">The SID document used to validate the settings file and 
        /// provide the mapping from settings to AddressValuePairs.</param>
        internal Settings(string filePath, ISidDocument sidDocument)
        {
            // As in the other constructor, the icon comes first; if a check below throws, Dispose
            // runs before the exception is rethrown, so the icon does not remain.
            SetupNotifyIcon();

            try
            {
            _settingsFile = new SettingsFile(filePath);
            // The version and compatibility checks below depend on the file contents, so Read must
            // come before them.
            _settingsFile.Read();

            // Version is checked before compatibility so an unsupported format is reported as such
            // rather than as a SID mismatch.
            if (!SettingsFile.IsSupportedVersion(_settingsFile.Version))
            {
                Trace.WriteLine("Settings file version is not supported in " + filePath,
                           "Settings");
                throw new InvalidOperationException("Settings file version is not supported");
            }

            // The SID is assigned only after the version check passes, and is needed by
            // IsCompatibleWith on the next step.
            _sidDocument = sidDocument;

            if (!_settingsFile.IsCompatibleWith(_sidDocument))
            {
                Trace.WriteLine(
                   String.Format("Settings file {0} and SID document are not compatible", filePath),
                   "Settings");
                throw new InvalidOperationException(
                   "The settings file and SID document are not compatible");
            }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Gives the user a tray menu entry that disposes this object, releasing the settings file
        /// without going through the calling script.
        /// </summary>
        private void SetupNotifyIcon()
        {
            _notifyIcon = new NotifyIcon();   
            _notifyIcon.Icon = Properties.Resources.ToolKit;
            _notifyIcon.Visible = true;         
            _notifyIcon.Text = Text;
            // The menu handler calls Dispose on this instance, so any later call from the script
            // that uses _settingsFile or _sidDocument will find them null.
            _notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("&Close Settings File", (sender, e) => Dispose())
            });
        }

        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Each field is nulled after disposal, so a second Dispose call, from the tray menu or
            // from the script, does nothing.
            if (_settingsFile != null)
            {
                _settingsFile.Dispose();
                _settingsFile = null;
            }

            if (_notifyIcon != null)
            {
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }

            _sidDocument = null;
        }

        /// <summary>
        /// Save the current settings to a new file path.
        /// </summary>
        /// <param name="filePath">The destination file path.</param>
        /// <exception cref="ArgumentException">SIDs of the source and destination settings 
        /// files do not match.</exception> 
        /// <exception cref="System.NotSupportedException">SIDs of the source and destination 
        /// settings files do not match.</exception> 
        /// <exception cref="ArgumentNullException">filePath is null.</exception>
        public void SaveToFile(string filePath)
        {
            String saveFailure = null;

            // The path is changed before saving, so this object refers to the new path from now on
            // even if the save fails.
            _settingsFile.FilePath = filePath;

            // Save reports results through callbacks; the success callback is empty and the
            // failure text is captured so it can be raised as an exception once Save returns.
            _settingsFile.Save(() =>
            {
            },
            (failure) =>
            {
                saveFailure = failure;
            },
            null);

            // A null failure text means success; any failure text, even an empty one, raises an
            // ArgumentException.
            if (saveFailure != null)
                throw new ArgumentException("Save Failed: " + saveFailure);
        }

        /// <summary>
        /// Returns true if the SID identifiers for this settings file and a programming 
        /// file match.
        /// </summary>
        /// <param name="getSidIdentifier">This delegate should return a null terminated 
        /// string representing the specified SID's identifier. If not specified the 
        /// identifier is assumed to be null terminated.</param>
        public bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier)
        {
            string message;
            // The mismatch text is logged but not returned; a null message is written to the trace
            // on success.
            bool compatible = IsCompatibleProgrammingFile(getSidIdentifier, out message);
            
            Trace.WriteLine(message, "Settings.IsCompatibleWithProgramFile");
            
            return compatible;
        }

        /// <summary>
        /// Gets an enumerator that enumerates AddressValuePairs to use with 
        /// MergeApplication.
        /// </summary>
        /// <param name="getSidIdentifier">A function for retrieving the SID identifier of a 
        /// programming file.</param>
        /// <returns>AddressValuePair enumerator containing settings information.</returns>
        /// <exception cref="Exception">Thrown if no address can be found for a setting or 
        /// settings file and application do not have the same identifier.</exception>
        public IEnumerator<AddressValuePair> GetMergeEnumerator(Func<uint, string> getSidIdentifier)
        {
            string message;

            // Settings are merged only into a programming file that carries the same SID
            // identifier.
            if (!IsCompatibleProgrammingFile(getSidIdentifier, out message))
                throw new Exception(message);

            List<AddressValuePair> addressValuePairs = new List<AddressValuePair>();

            // Byte order comes from the SID: a SID that is not most significant byte first yields
            // little-endian encoded values.
            AddSettings(addressValuePairs, !_sidDocument.IsMostSignificantByteFirst);

            return addressValuePairs.GetEnumerator();
        }

        /// <summary>
        /// Returns true with a null error only when the SID has an identifier address and the
        /// identifier read from the programming file at that address equals the SID's identifier
        /// text exactly.
        /// </summary>
        private bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier, 
            out string error)
        {
            if (_sidDocument.IdentifierAddress.HasValue == false)
            {
                error = "The SID does not have an address for the SID identifier";
                return false;
            }

            // The delegate is given the SID identifier address and must return the identifier text
            // stored there in the programming file.
            string applicationSidIdentifier = getSidIdentifier(_sidDocument.IdentifierAddress.Value);
            // The comparison is ordinal and case-sensitive; a null result from the delegate never
            // matches.
            error = _sidDocument.Identifier.ToString().Equals(applicationSidIdentifier) ? null :
                "Programming file SID identifier (" + applicationSidIdentifier + ") does not match " +
                "SID (" + _sidDocument.Identifier + ").";
            return error == null;
        }
        
        private IParameterDescriptor GetDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            // The lookup result is cast with as, so an entry of another type is treated the same
            // as a missing name.
            IParameterDescriptor descriptor = _sidDocument.ParameterDescriptors[name] as IParameterDescriptor;
            if (descriptor == null)
                throw new Exception("Setting descriptor not found: " + settingName);
            return descriptor;
        }

        /// <summary>
        /// A descriptor that exists in the SID can still be absent from this file, for example when
        /// the file was created with only some groups.
        /// </summary>
        private IParameter GetSetting(IParameterDescriptor descriptor)
        {
            IParameter setting = _settingsFile.GetIParameter(descriptor.Name);
            if (setting == null)
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            return setting;
        }

        private void ValidateAndSetValue(IParameter setting, TextValue value)
        {
            // Only basic parameters can be set by name; array and lookup table settings are
            // rejected here.
            IBasicParameter basicParameter = setting as IBasicParameter;
            if (basicParameter == null)
                throw new Exception("Setting is not a supported type: " + setting.Name.DisplayName);

            // The value is validated before writing, so an invalid value leaves the stored setting
            // unchanged.
            if (basicParameter.IsValidValue(value) == false)
                throw new Exception(String.Format("Value {0} is not valid for setting {1}.",
                   value, setting.Name.DisplayName));

            basicParameter.WriteValue(value, null, null);
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, bool value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // Invariant culture keeps the text form independent of the machine's regional
            // settings; a bool is written as "True" or "False".
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, short value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, int value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, byte value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, ushort value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, uint value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, float value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // The "r" round-trip format keeps every significant digit of the float, so the text
            // parses back to the same value; 0.1f is written as 0.1 rather than a rounded or
            // padded form.
            ValidateAndSetValue(setting, new TextValue(value.ToString(RoundTripFormat, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, decimal value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetValue(string settingName, DateTime value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // The invariant culture date text is month/day/year with a 24-hour time, for example
            // 03/15/2024 14:05:00.
            ValidateAndSetValue(setting, new TextValue(value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetStringValue(string settingName, string value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value));
        }

        /// <summary>
        /// Sets the value of a settings setting to the given value.
        /// </summary>
        /// <param name="settingName">Setting name of the setting to set.</param>
        /// <param name="value">New value.</param>
        /// <exception cref="Exception">Thrown if the setting cannot be found or if the value is not
        /// valid.</exception>
        public void SetEnumeratedValue(string settingName, string value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value));
        }

        /// <summary>
        /// Only basic, array and lookup table parameters are converted; any other parameter type is
        /// skipped without a message.
        /// </summary>
        private void AddSettings(ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            foreach (IParameter param in _settingsFile)
            {
                if (param is IBasicParameter)
                    AddBasicParameter((IBasicParameter)param, addressValuePairs, isLittleEndian);
                else if (param is IArrayParameter)
                    AddArrayParameter((IArrayParameter)param, addressValuePairs, isLittleEndian);
                else if (param is LookupTableParameter)
                    AddLookupTableParameter((LookupTableParameter)param, addressValuePairs,
                                            isLittleEndian);
            }
        }

        private void AddBasicParameter(IBasicParameter parameter,
            ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            // Derived parameters have no storage of their own and produce no address/value pair.
            if (parameter.Descriptor.IsDerived)
                return;

            // A setting without an address is logged and skipped rather than failing the merge, so
            // the merge can return fewer pairs than there are settings.
            if (parameter.Descriptor.Address.HasValue == false)
            {
                Trace.WriteLine("No address for " + parameter.Name + " in SID.",
                   "Settings.GetMergeEnumerator Error");
                return;
            }

            // Each setting gets its own stream, so each pair's bytes begin at that setting's
            // address.
            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            parameter.Descriptor.DataTypeDescriptor.WriteValueToStream(parameter.TextValue, dataStream);
            addressValuePairs.Add(new AddressValuePair(parameter.Descriptor.Address.Value,
               dataStream.EncodedData));
        }

        private void AddLookupTableParameter(LookupTableParameter lookupTableParam,
           ICollection<AddressValuePair> addressValuePairs,
           bool isLittleEndian)
        {
            // Only arrays marked as settings within the table are merged; the other arrays of the
            // table are left out.
            foreach (IArrayParameter arrayParam in lookupTableParam.Value.Arrays)
            {
                if (arrayParam.Descriptor.IsSetting)
                    AddArrayParameter(arrayParam, addressValuePairs, isLittleEndian);
            }
        }

        private void AddArrayParameter(IArrayParameter arrayParam,
           ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            if (arrayParam.Descriptor.Address.HasValue == false)
            {
                Trace.WriteLine("No address for " + arrayParam.Name + " in SID.",
                   "Settings.GetMergeEnumerator Error");
                return;
            }

            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            IArrayDescriptor arrayDescriptor = (IArrayDescriptor)arrayParam.Descriptor.DataTypeDescriptor;


            // Each element is converted from user units to device units before encoding, and the
            // elements are written back to back in order, so the whole array becomes one pair at
            // the array's start address.
            Array.ForEach(arrayParam.TextValue.Elements, (value => arrayDescriptor.WriteValueToStream(arrayDescriptor.UserToDevice(value), dataStream)));

            addressValuePairs.Add(new AddressValuePair(arrayParam.Descriptor.Address.Value,
               dataStream.EncodedData));
        }

        /// <summary>
        /// The .NET round-trip numeric format specifier.
        /// </summary>
        private static readonly string RoundTripFormat = "r";

        private SettingsFile _settingsFile;
        private ISidDocument _sidDocument;
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        /// <summary>
        /// A SID address of a setting and the binary value that should be written there.
        /// </summary>
        public struct AddressValuePair
        {
            public AddressValuePair(UInt32 address, Byte[] value)
            {
                Address = address;
                Value = value;
            }

            /// <summary>
            /// A map from the SID addresses for settings to the binary values that 
            /// should be written.
            /// </summary>
            public UInt32 Address;
            public Byte[] Value;
        }
    }
}
