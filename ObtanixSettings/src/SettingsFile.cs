using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// A settings file (.wset): values for the settings of one device application, named by the
    /// specification and identifier of its SID. The file is a header, written field by field
    /// (format version, SID specification, identifier and description, the SID's strict and
    /// partial flags, whether the file is partial, notes, the message shown when the file is
    /// loaded into a device), then the settings as one binary-serialized array of parameters.
    /// Files are written in format version 20.
    /// The parameters carry their descriptors, so a file is read without its SID; a version 1
    /// file takes its descriptors from the SID it is read with.
    /// </summary>
    public class SettingsFile : ISettingsFile, IEnumerable
    {
        private const int CurrentVersion = 20;
        private const string DocumentKey = "IParameterDocument";

        private readonly Dictionary<ParameterName, IParameter> _settings = new Dictionary<ParameterName, IParameter>();
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        private ISidDocument _sidDocument;
        private string _notes;
        private bool _hasChanged;

        public event ChangeStatusEventHandler Changed;

        /// <summary>
        /// An existing file's header is read; its settings are read by Read. A path with no file
        /// gives an empty file to save there.
        /// </summary>
        public SettingsFile(string filePath)
        {
            FilePath = filePath;
            Version = CurrentVersion;
            if (File.Exists(filePath))
            {
                using (var stream = File.OpenRead(filePath))
                {
                    ReadHeader(new BinaryReader(stream));
                }
            }
        }

        /// <summary>
        /// An empty file for the SID; name stands for its path.
        /// </summary>
        public SettingsFile(string name, ISidDocument sidDocument)
        {
            FilePath = name;
            Version = CurrentVersion;
            AssociateWith(sidDocument);
            IsLoaded = true;
        }

        /// <summary>
        /// Every setting of the SID with its initial value.
        /// </summary>
        public SettingsFile(ISidDocument sidDocument)
            : this(sidDocument, null)
        {
        }

        /// <summary>
        /// The settings of the groups (every setting when there are none) with their initial
        /// values.
        /// </summary>
        public SettingsFile(ISidDocument sidDocument, ICollection<GroupDescriptor> groups)
            : this((string)null, sidDocument)
        {
            AddSettingsWithInitialValues(SettingDescriptors(sidDocument, groups), sidDocument);
        }

        /// <summary>
        /// A partial file holding copies of the given settings of the original.
        /// </summary>
        public SettingsFile(SettingsFile original, IList<IParameter> settings)
        {
            Version = CurrentVersion;
            CopyHeader(original);
            IsPartial = true;
            IsLoaded = true;
            foreach (IParameter setting in BasesFirst(settings))
            {
                CopySetting(setting, Descriptor(setting));
            }
        }

        #region File

        public string FilePath { get; set; }

        public int Version { get; private set; }

        public string SidSpecification { get; private set; }

        public ApplicationIdentifier SidIdentifier { get; private set; }

        public string ApplicationDescription { get; private set; }

        public bool StrictSpecificationCompatibility { get; private set; }

        public bool PartialSettingsCreationAllowed { get; private set; }

        public bool IsPartial { get; private set; }

        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                MarkChanged();
            }
        }

        /// <summary>
        /// Shown to the user before the file is loaded into a device; null for none.
        /// </summary>
        public string LoadMessage { get; set; }

        public bool ShowLoadMessageAsWarning { get; set; }

        /// <summary>
        /// True once the settings are in memory: read, or made here.
        /// </summary>
        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// The format written now, and version 1, read with its SID.
        /// </summary>
        public static bool IsSupportedVersion(int version)
        {
            return version == 1 || version == CurrentVersion;
        }

        public void Read()
        {
            Read(null);
        }

        /// <summary>
        /// Reads the settings. With a SID, each is taken over by the SID's setting of its name
        /// (those the SID lacks are left out) and the file is associated with the SID; a version 1
        /// file is read so only.
        /// </summary>
        public void Read(ISidDocument sidDocument)
        {
            using (var stream = File.OpenRead(FilePath))
            {
                ReadHeader(new BinaryReader(stream));
                if (!IsSupportedVersion(Version) || Version == 1 && sidDocument == null)
                {
                    throw new FormatException(string.Format("Settings file format version {0} cannot be read{1}.", Version, Version == 1 ? " without its SID" : string.Empty));
                }
                var context = new DocumentSerializationContext(Version);
                context.StoreTemporary(null, DocumentKey, this);
                var formatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, context) };
                _settings.Clear();
                foreach (IParameter setting in (IParameter[])formatter.Deserialize(stream))
                {
                    Add(setting);
                }
                context.FinishDeserialization();
            }
            if (sidDocument != null)
            {
                IParameter[] settings = _settings.Values.ToArray();
                _settings.Clear();
                AssociateWith(sidDocument);
                CopySettings(settings);
            }
            IsLoaded = true;
            _hasChanged = false;
        }

        /// <summary>
        /// Writes the file, keeping the one it replaces as "&lt;path&gt;.backup". The callbacks are
        /// called before this returns, through synchronizeObject when called from another thread.
        /// </summary>
        public void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            Action result;
            try
            {
                if (File.Exists(FilePath))
                {
                    File.Copy(FilePath, FilePath + ".backup", true);
                }
                using (var stream = new FileStream(FilePath, FileMode.Create))
                {
                    Version = CurrentVersion;
                    WriteHeader(new BinaryWriter(stream));
                    var context = new DocumentSerializationContext(Version);
                    new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.File, context) }.Serialize(stream, _settings.Values.ToArray());
                }
                _hasChanged = false;
                result = saveFinished;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Settings file " + FilePath + " could not be saved: " + e, "Settings");
                result = () => saveFailed(e.Message);
            }
            if (synchronizeObject != null && synchronizeObject.InvokeRequired)
            {
                synchronizeObject.Invoke(result, null);
            }
            else
            {
                result();
            }
        }

        private void ReadHeader(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            SidSpecification = reader.ReadString();
            SidIdentifier = new ApplicationIdentifier(reader.ReadString());
            ApplicationDescription = reader.ReadString();
            StrictSpecificationCompatibility = reader.ReadBoolean();
            PartialSettingsCreationAllowed = reader.ReadBoolean();
            IsPartial = reader.ReadBoolean();
            _notes = reader.ReadString();
            LoadMessage = reader.ReadString();
            LoadMessage = LoadMessage.Length == 0 ? null : LoadMessage;
            ShowLoadMessageAsWarning = reader.ReadBoolean();
        }

        private void WriteHeader(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(SidSpecification ?? string.Empty);
            writer.Write(SidIdentifier?.ToString() ?? string.Empty);
            writer.Write(ApplicationDescription ?? string.Empty);
            writer.Write(StrictSpecificationCompatibility);
            writer.Write(PartialSettingsCreationAllowed);
            writer.Write(IsPartial);
            writer.Write(_notes ?? string.Empty);
            writer.Write(LoadMessage ?? string.Empty);
            writer.Write(ShowLoadMessageAsWarning);
            writer.Flush();
        }

        public void AssociateWith(ISidDocument sidDocument)
        {
            _sidDocument = sidDocument;
            SidSpecification = sidDocument.Specification;
            SidIdentifier = sidDocument.Identifier;
            ApplicationDescription = sidDocument.ApplicationDescription;
            StrictSpecificationCompatibility = sidDocument.StrictSpecificationCompatibility;
            PartialSettingsCreationAllowed = sidDocument.AllowPartialSettingsCreation;
            MarkChanged();
        }

        private void CopyHeader(SettingsFile other)
        {
            _sidDocument = other._sidDocument;
            SidSpecification = other.SidSpecification;
            SidIdentifier = other.SidIdentifier;
            ApplicationDescription = other.ApplicationDescription;
            StrictSpecificationCompatibility = other.StrictSpecificationCompatibility;
            PartialSettingsCreationAllowed = other.PartialSettingsCreationAllowed;
        }

        public void UpdatePartialFlag(bool isPartial, string loadMessage, bool showLoadMessageAsWarning)
        {
            IsPartial = isPartial;
            LoadMessage = loadMessage;
            ShowLoadMessageAsWarning = showLoadMessageAsWarning;
            MarkChanged();
        }

        /// <summary>
        /// Same specification, or, unless the file asks for strict compatibility, a SID that has
        /// every setting of the file.
        /// </summary>
        public bool IsCompatibleWith(ISidDocument sidDocument)
        {
            return sidDocument.Specification == SidSpecification ||
                   !StrictSpecificationCompatibility && _settings.Values.All(setting => FindDescriptor(sidDocument, setting) != null);
        }

        /// <summary>
        /// Both files hold settings of the same names.
        /// </summary>
        public bool IsCompatibleWith(SettingsFile other)
        {
            return GetSettingNameDifferences(other).Length == 0 && other.GetSettingNameDifferences(this).Length == 0;
        }

        public void Export(IExportFormatter formatter, string numberFormat)
        {
            formatter.RenderHeader(Path.GetFileNameWithoutExtension(FilePath),
                                   new[,] { { "SID Specification", "Application" }, { SidSpecification, ApplicationDescription } }, Notes);
            foreach (IParameter setting in _settings.Values.OrderBy(setting => setting.Name.EscapedName, StringComparer.Ordinal))
            {
                setting.Export(formatter, numberFormat, CultureInfo.CurrentCulture);
            }
            formatter.RenderFooter(string.Empty);
            formatter.Close();
        }

        public void Dispose()
        {
            _parameterWriteScheduler.Clear();
            _settings.Clear();
        }

        #endregion

        #region Settings

        public IEnumerator GetEnumerator()
        {
            return _settings.Values.GetEnumerator();
        }

        public IParameter GetIParameter(ParameterName paramName)
        {
            IParameter setting;
            return _settings.TryGetValue(paramName, out setting) ? setting : null;
        }

        public ICollection<string> GetParameterNames()
        {
            return _settings.Keys.Select(name => name.EscapedName).ToList();
        }

        /// <summary>
        /// The settings of this file that the other lacks.
        /// </summary>
        public ParameterName[] GetSettingNameDifferences(SettingsFile other)
        {
            return _settings.Keys.Where(name => other.GetIParameter(name) == null).ToArray();
        }

        /// <summary>
        /// The settings of both files whose values differ.
        /// </summary>
        public ParameterName[] GetParameterValueDifferences(SettingsFile other)
        {
            return _settings.Values.Where(setting =>
            {
                IParameter otherSetting = other.GetIParameter(setting.Name);
                return otherSetting != null && (!setting.IsComparableTo(otherSetting) || !setting.HasSameValueAs(otherSetting));
            }).Select(setting => setting.Name).ToArray();
        }

        /// <summary>
        /// This file (the other) against a reference file: the settings found in one of them only,
        /// and the values that differ.
        /// </summary>
        public SettingsFileDifference GetDifference(SettingsFile referenceFile)
        {
            var difference = new SettingsFileDifference(FilePath, referenceFile.FilePath);
            foreach (ParameterName name in GetSettingNameDifferences(referenceFile))
            {
                difference.AddOtherSettingDifference(Descriptor(GetIParameter(name)), Value(GetIParameter(name)));
            }
            foreach (ParameterName name in referenceFile.GetSettingNameDifferences(this))
            {
                difference.AddReferenceSettingDifference(Descriptor(referenceFile.GetIParameter(name)), referenceFile.SidDocument, Value(referenceFile.GetIParameter(name)));
            }
            difference.AddValueDifferences(GetParameterValueDifferences(referenceFile).Select(name =>
            {
                IParameter setting = GetIParameter(name);
                IParameter referenceSetting = referenceFile.GetIParameter(name);
                return setting is IBasicParameter && referenceSetting is IBasicParameter
                    ? new BasicValueDifference((IBasicParameter)setting, (IBasicParameter)referenceSetting)
                    : (IValueDifference)new CompositeValueDifference(setting, referenceSetting);
            }).ToList());
            return difference;
        }

        /// <summary>
        /// This file, converted from the source file to the SID, against the SID: the source's
        /// settings the SID lacks, the SID's settings missing here, and those of the source that
        /// are missing because their values do not fit the SID's settings.
        /// </summary>
        internal SettingsFileDifference GetConversionDifference(SettingsFile source, ISidDocument sidDocument)
        {
            var difference = new SettingsFileDifference(source.FilePath, FilePath);
            var scratch = new SettingsFile(null, sidDocument);
            foreach (IParameter setting in BasesFirst(source._settings.Values))
            {
                IParameterDescriptor descriptor = FindDescriptor(sidDocument, setting);
                if (descriptor == null)
                {
                    difference.AddOtherSettingDifference(Descriptor(setting), Value(setting));
                    continue;
                }
                try
                {
                    scratch.CopySetting(setting, descriptor);
                }
                catch (Exception e)
                {
                    if (GetIParameter(descriptor.Name) == null)
                    {
                        difference.AddDataTypeDifference(descriptor, e);
                    }
                }
            }
            foreach (IParameterDescriptor descriptor in SettingDescriptors(sidDocument, null))
            {
                if (GetIParameter(descriptor.Name) == null && !difference.DataTypeDifferences.ContainsKey(descriptor))
                {
                    difference.AddReferenceSettingDifference(descriptor, sidDocument, null);
                }
            }
            return difference;
        }

        /// <summary>
        /// A file for the SID holding the source's values of the settings the SID has, in the
        /// SID's descriptors; a value that does not fit is left out.
        /// </summary>
        public static SettingsFile CreateSettingsFileFromSource(SettingsFile source, ISidDocument sidDocument, string fileName)
        {
            var target = new SettingsFile(fileName, sidDocument) { Notes = source.Notes };
            target.UpdatePartialFlag(source.IsPartial, source.LoadMessage, source.ShowLoadMessageAsWarning);
            target.CopySettings(source._settings.Values);
            return target;
        }

        /// <summary>
        /// Every setting of the SID, with the source's value where it fits and the initial value
        /// otherwise.
        /// </summary>
        public static SettingsFile CreateSettingsFileFromDefaultsAndCopyValuesFromSource(SettingsFile source, ISidDocument sidDocument, string fileName)
        {
            var target = new SettingsFile(sidDocument) { FilePath = fileName };
            target.CopySettings(source._settings.Values);
            return target;
        }

        /// <summary>
        /// Copies the settings that this file's SID has; a value that does not fit is left out.
        /// </summary>
        private void CopySettings(IEnumerable<IParameter> settings)
        {
            foreach (IParameter setting in BasesFirst(settings))
            {
                IParameterDescriptor descriptor = FindDescriptor(_sidDocument, setting);
                try
                {
                    if (descriptor != null)
                    {
                        CopySetting(setting, descriptor);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Setting {0} not copied: {1}", setting.Name, e.Message), "Settings");
                }
            }
        }

        /// <summary>
        /// Adds the setting with the descriptor and the value of the given setting.
        /// </summary>
        private IParameter CopySetting(IParameter setting, IParameterDescriptor descriptor)
        {
            var basicOrArray = setting as IBasicOrArrayParameter;
            var table = setting as LookupTableParameter;
            var logicManager = setting as ILogicManagerParameter;
            if (setting is IBasicParameter && ((IBasicParameter)setting).IsDerived)
            {
                return AddDerivedSettingWithExistingBaseParameter((ParameterDescriptor)descriptor);
            }
            if (basicOrArray != null)
            {
                return AddSetting((ParameterDescriptor)descriptor, Value(setting));
            }
            if (table != null)
            {
                return AddSetting((LookupTableDescriptor)descriptor, table.OutputArray.TextValue, table.IndexArrays.Select(index => index.TextValue).ToList());
            }
            if (logicManager != null)
            {
                var value = (LogicManagerValue)logicManager.Value;
                ILogicManagerParameter copy = AddSetting((LogicManagerDescriptor)descriptor);
                copy.Value = new LogicManagerValue(value.DelayOn, value.DelayOff, value.UnaryOperator1, value.BinaryOperator1, value.UnaryOperator2, value.BinaryOperator2,
                                                   value.UnaryOperator3, value.InputSelector1.Name, value.InputSelector2.Name, value.InputSelector3.Name,
                                                   (LogicManagerDescriptor)descriptor);
                return copy;
            }
            var structure = (StructureParameter)setting;
            return AddSetting((StructureParameterDescriptor)descriptor, structure.IsValued ? structure.TextValue : null);
        }

        public IParameter AddSetting(ParameterDescriptor descriptor)
        {
            return AddSetting(descriptor, null);
        }

        /// <summary>
        /// Adds the setting, or takes the one of its name; a value given is written to it.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value)
        {
            IParameter setting = GetIParameter(descriptor.Name);
            if (setting == null)
            {
                return Add(ParameterBuilder.CreateSettingParameter(descriptor, this, value));
            }
            if (value != null && setting is IArrayParameter)
            {
                ((IArrayParameter)setting).WriteValues(0, value.Elements, null);
            }
            else if (value != null)
            {
                ((IBasicParameter)setting).WriteValue(value, null);
            }
            return setting;
        }

        /// <summary>
        /// Null when the setting's base is not in this file.
        /// </summary>
        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
        {
            ParameterName baseName = derivedDescriptor.ComputedBaseParameterName ?? ((StructureFieldParameterDescriptor)derivedDescriptor).BaseParameterName;
            return GetIParameter(baseName) == null ? null : AddSetting(derivedDescriptor);
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor)
        {
            return AddSetting(descriptor, null, null);
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            LookupTableParameter table = GetTableParameter(descriptor.Name);
            if (table == null)
            {
                return Add(indexValues == null ? ParameterBuilder.CreateLookupTableParameter(descriptor, this)
                                               : ParameterBuilder.CreateLookupTableParameter(descriptor, this, outputValue, indexValues));
            }
            if (outputValue != null)
            {
                table.OutputArray.WriteValues(0, outputValue.Elements, null);
            }
            for (int i = 0; indexValues != null && i < indexValues.Count; i++)
            {
                table.IndexArrays[i].WriteValues(0, indexValues[i].Elements, null);
            }
            return table;
        }

        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            return GetLogicManagerParameter(descriptor.Name) ?? (ILogicManagerParameter)Add(ParameterBuilder.CreateLogicManagerParameter(descriptor, this));
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor)
        {
            return AddSetting(descriptor, null);
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value)
        {
            StructureParameter structure = GetStructureParameter(descriptor.Name);
            if (structure == null)
            {
                return Add(ParameterBuilder.CreateStructureParameter(descriptor, this, value));
            }
            if (value != null)
            {
                structure.WriteValue(value, null);
            }
            return structure;
        }

        /// <summary>
        /// Adds the settings with their initial values, in the SID's order, where a setting comes
        /// after those it rests on.
        /// </summary>
        public void AddSettingsWithInitialValues(IEnumerable<IParameterDescriptor> descriptors, ISidDocument sidDocument)
        {
            var names = new HashSet<ParameterName>(descriptors.Select(descriptor => descriptor.Name));
            foreach (IParameterDescriptor descriptor in SettingDescriptors(sidDocument, null).Where(descriptor => names.Contains(descriptor.Name)))
            {
                AddSetting(descriptor);
            }
        }

        /// <summary>
        /// Adds the missing settings that may take their initial values, when initial values are
        /// to be used. True when none is missing any more.
        /// </summary>
        public bool MakeComplete(IEnumerable<IParameterDescriptor> missingSettings, bool useInitialValues, ISidDocument sidDocument)
        {
            if (useInitialValues)
            {
                AddSettingsWithInitialValues(missingSettings.Where(AllowsSettingsCreationFromDefaultValues), sidDocument);
            }
            return missingSettings.All(descriptor => GetIParameter(descriptor.Name) != null);
        }

        public void RemoveSetting(ParameterName name)
        {
            if (_settings.Remove(name))
            {
                MarkChanged();
            }
        }

        private IParameter AddSetting(IParameterDescriptor descriptor)
        {
            var parameterDescriptor = descriptor as ParameterDescriptor;
            var table = descriptor as LookupTableDescriptor;
            var logicManager = descriptor as LogicManagerDescriptor;
            if (parameterDescriptor != null)
            {
                return IsBuiltOverBase(parameterDescriptor) ? AddDerivedSettingWithExistingBaseParameter(parameterDescriptor) : AddSetting(parameterDescriptor);
            }
            if (table != null)
            {
                return AddSetting(table);
            }
            return logicManager != null ? AddSetting(logicManager) : AddSetting((StructureParameterDescriptor)descriptor);
        }

        private IParameter Add(IParameter setting)
        {
            _settings[setting.Name] = setting;
            setting.Changed += SettingChanged;
            MarkChanged();
            return setting;
        }

        private void SettingChanged(IParameter setting)
        {
            MarkChanged();
        }

        private void MarkChanged()
        {
            _hasChanged = true;
            Changed?.Invoke(this);
        }

        /// <summary>
        /// The SID's settings (those of the groups, when there are any): the plain ones, arrays
        /// outside lookup tables, lookup tables, logic managers and structures, then those built
        /// over another (computed parameters, structure fields).
        /// </summary>
        private static IEnumerable<IParameterDescriptor> SettingDescriptors(ISidDocument sidDocument, ICollection<GroupDescriptor> groups)
        {
            List<LookupTableDescriptor> tables = sidDocument.LookupTableDescriptors.Values.Cast<LookupTableDescriptor>().ToList();
            var tableArrays = new HashSet<ParameterName>(tables.SelectMany(table => table.IndexArrayDescriptors.Concat(new[] { table.OutputArrayDescriptor })).Select(array => array.Name));
            List<ParameterDescriptor> parameters = sidDocument.ParameterDescriptors.Values.OfType<ParameterDescriptor>().Where(descriptor => descriptor.IsSetting).ToList();
            IEnumerable<IParameterDescriptor> descriptors = parameters.Where(descriptor => !IsBuiltOverBase(descriptor)).Cast<IParameterDescriptor>()
                .Concat(sidDocument.ArrayDescriptors.Values.OfType<ParameterDescriptor>().Where(descriptor => descriptor.IsSetting && !tableArrays.Contains(descriptor.Name)))
                .Concat(tables.Where(table => table.OutputArrayDescriptor.IsSetting))
                .Concat(sidDocument.LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>())
                .Concat(sidDocument.StructureParameterDescriptors.Values.Where(descriptor => !descriptor.IsReadOnly))
                .Concat(parameters.Where(IsBuiltOverBase));
            if (groups == null || groups.Count == 0)
            {
                return descriptors.ToList();
            }
            var names = new HashSet<ParameterName>(groups.SelectMany(group => group.ParameterNames));
            return descriptors.Where(descriptor => names.Contains(descriptor.Name)).ToList();
        }

        private static bool IsBuiltOverBase(ParameterDescriptor descriptor)
        {
            return descriptor.ComputedBaseParameterName != null || descriptor is StructureFieldParameterDescriptor;
        }

        /// <summary>
        /// The derived settings after the others, which they rest on; the order stays otherwise.
        /// </summary>
        internal static IEnumerable<IParameter> BasesFirst(IEnumerable<IParameter> settings)
        {
            return settings.OrderBy(setting => setting is IBasicParameter && ((IBasicParameter)setting).IsDerived);
        }

        /// <summary>
        /// The SID's setting of the setting's name and kind; null when there is none.
        /// </summary>
        private static IParameterDescriptor FindDescriptor(ISidDocument sidDocument, IParameter setting)
        {
            if (setting is LookupTableParameter)
            {
                return sidDocument.LookupTableDescriptors[setting.Name] as IParameterDescriptor;
            }
            if (setting is ILogicManagerParameter)
            {
                return sidDocument.LogicManagerDescriptors[setting.Name] as IParameterDescriptor;
            }
            if (setting is StructureParameter)
            {
                StructureParameterDescriptor descriptor;
                return sidDocument.StructureParameterDescriptors.TryGetValue(setting.Name, out descriptor) ? descriptor : null;
            }
            return (sidDocument.ParameterDescriptors[setting.Name] ?? sidDocument.ArrayDescriptors[setting.Name]) as IParameterDescriptor;
        }

        private static IParameterDescriptor Descriptor(IParameter setting)
        {
            var basicOrArray = setting as IBasicOrArrayParameter;
            var table = setting as LookupTableParameter;
            var logicManager = setting as ILogicManagerParameter;
            if (basicOrArray != null)
            {
                return basicOrArray.Descriptor;
            }
            if (table != null)
            {
                return table.Descriptor;
            }
            return logicManager != null ? (IParameterDescriptor)logicManager.Descriptor : ((StructureParameter)setting).Descriptor;
        }

        private static TextValue Value(IParameter setting)
        {
            var basicOrArray = setting as IBasicOrArrayParameter;
            return basicOrArray != null && basicOrArray.IsValued ? basicOrArray.TextValue : null;
        }

        private static bool AllowsSettingsCreationFromDefaultValues(IParameterDescriptor descriptor)
        {
            var parameterDescriptor = descriptor as ParameterDescriptor;
            var table = descriptor as LookupTableDescriptor;
            var logicManager = descriptor as LogicManagerDescriptor;
            if (parameterDescriptor != null)
            {
                return parameterDescriptor.AllowSettingsCreationFromDefaultValues;
            }
            if (table != null)
            {
                return table.AllowSettingsCreationFromDefaultValues;
            }
            return logicManager != null ? logicManager.AllowSettingsCreationFromDefaultValues
                                        : ((StructureParameterDescriptor)descriptor).AllowSettingsCreationFromDefaultValues;
        }

        #endregion

        #region IParameterDocument

        public ISidDocument SidDocument => _sidDocument;

        /// <summary>
        /// A settings file serves no session.
        /// </summary>
        public ISession Session
        {
            get { return null; }
            set { throw new NotSupportedException("A settings file has no session."); }
        }

        public bool HasChanged => _hasChanged;

        public ParameterWriteScheduler ParameterWriteScheduler => _parameterWriteScheduler;

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }

        public DesignedDeviceApplication DesignedDeviceApplication => null;

        /// <summary>
        /// A settings file is not tied to a device, so it serves every user.
        /// </summary>
        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            return true;
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            return false;
        }

        public bool SupportsSaveValues => FilePath != null;

        public bool SupportsLockIO => false;

        public string LockIOConfirmationMessage => null;

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO,
                           Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            lockIODisabled?.Invoke("A settings file has no inputs and outputs to lock.");
        }

        /// <summary>
        /// Save writes the file before it returns, so there is nothing to cancel.
        /// </summary>
        public void CancelSave()
        {
        }

        public IBasicParameter Parameter(ParameterName paramName)
        {
            return GetIParameter(paramName) as IBasicParameter;
        }

        /// <summary>
        /// The setting of the descriptor's name, added when the file lacks it.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor pd)
        {
            return Parameter(pd.Name) ?? (IBasicParameter)AddSetting(pd);
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            return GetIParameter(arrayName) as IArrayParameter;
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            return GetIParameter(tableName) as LookupTableParameter;
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return GetIParameter(name) as ILogicManagerParameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            return GetIParameter(name) as StructureParameter;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            return new BitFieldParameter(bitDescriptor, Parameter(bitVectorDescriptor));
        }

        /// <summary>
        /// Functions and event lists are not settings.
        /// </summary>
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            return null;
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return null;
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            return null;
        }

        /// <summary>
        /// A settings file has no device settings.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            throw new NotSupportedException("A settings file has no device settings.");
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            throw new NotSupportedException("A settings file has no device settings.");
        }

        /// <summary>
        /// A writer that copies the changed settings into the target document.
        /// </summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            return new ParameterWriter(_settings.Values.Where(setting => setting.HasChanges).ToList(), targetParameterDocument, writeFinished, writeFailed);
        }

        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
        {
            IParameter setting = GetIParameter(parameterName);
            return setting == null ? new string[0] : setting.GetMatchingValues(new Regex(searchExpression, options));
        }

        #endregion

        #region IDescriptorProvider

        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            IParameter setting = GetIParameter(toolParameterName.ParameterName);
            return setting == null ? null : Descriptor(setting);
        }

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            return Descriptor(toolParameterName) as ParameterDescriptor;
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            return Descriptor(toolParameterName) as LookupTableDescriptor;
        }

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            return GetArrayParameter(toolParameterName.ParameterName)?.Descriptor;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            return Descriptor(toolParameterName) as LogicManagerDescriptor;
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        #endregion
    }
}
