using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.SidWriter;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using EnumeratedIntegerDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EventStatusDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// A SID project: the specification (.wsid_prj) together with the parameters of the device
    /// application it describes (<see cref="AllItemsSidDocument"/>, read from an object file or a
    /// device). Creating it brings the specification in line with the application; the SID file is
    /// written from both.
    /// </summary>
    public class SidProjectDocument
    {
        private readonly SidSpecDocument _sidSpecDocument;
        private readonly ISidDocument _allItemsSidDocument;
        private bool _isNewSpec;

        /// <summary>
        /// Raised whenever the specification is marked changed or saved.
        /// </summary>
        public event Action OnChanged;

        private SidProjectDocument(SidSpecDocument sidSpecDocument, ISidDocument allItemsSidDocument, bool isNewSpec)
        {
            _sidSpecDocument = sidSpecDocument;
            _allItemsSidDocument = allItemsSidDocument;
            _isNewSpec = isNewSpec;
            _sidSpecDocument.Changed += delegate { if (OnChanged != null) OnChanged(); };
        }

        /// <summary>
        /// Opens the project file, or starts a new one of that name where none exists, for the
        /// application of the object file. What the object file changed in the project is listed in
        /// warnings, and the project is then marked changed.
        /// </summary>
        public static SidProjectDocument Create(string projectFileName, string objectFileName, List<string> warnings)
        {
            return Create(projectFileName, new ObjectSidDocument(objectFileName), warnings);
        }

        /// <summary>
        /// As above, for the parameters read from a device.
        /// </summary>
        public static SidProjectDocument Create(string projectFileName, ISidDocument sidDocument, List<string> warnings)
        {
            bool isNew = !File.Exists(projectFileName);
            SidSpecDocument spec = isNew ? new SidSpecDocument(projectFileName) : SidSpecDocument.Load(projectFileName);
            var project = new SidProjectDocument(spec, sidDocument, isNew);
            if (!isNew)
            {
                project.MatchApplication(warnings);
            }
            return project;
        }

        /// <summary>
        /// Items the application no longer has are removed, since a SID can give them no address;
        /// types and enumerations follow the application's.
        /// </summary>
        private void MatchApplication(List<string> warnings)
        {
            int count = warnings.Count;
            MatchParameters(_sidSpecDocument.ParameterDescriptors, warnings);
            MatchParameters(_sidSpecDocument.FunctionParameterDescriptors, warnings);
            foreach (EventStatusDescriptor eventStatus in _sidSpecDocument.EventStatusDescriptors.Values.Cast<EventStatusDescriptor>().ToList())
            {
                if (!_allItemsSidDocument.EventStatusDescriptors.Contains(eventStatus.Name))
                {
                    _sidSpecDocument.EventStatusDescriptors.Remove(eventStatus.Name);
                    warnings.Add("Event status " + eventStatus.Name.DisplayName + " is not in the application and was removed from the project.");
                }
            }
            if (warnings.Count > count)
            {
                _sidSpecDocument.HasChanged = true;
            }
        }

        private void MatchParameters(Dictionary<ParameterName, SpecItemDescriptor> descriptors, List<string> warnings)
        {
            foreach (SpecItemDescriptor descriptor in descriptors.Values.ToList())
            {
                ParameterDescriptor applicationDescriptor = _allItemsSidDocument.ParameterDescriptors[descriptor.Name] as ParameterDescriptor;
                if (applicationDescriptor == null)
                {
                    descriptors.Remove(descriptor.Name);
                    warnings.Add("Parameter " + descriptor.Name.DisplayName + " is not in the application and was removed from the project.");
                    continue;
                }
                IDataTypeDescriptor applicationType = applicationDescriptor.DataTypeDescriptor;
                var enumerated = descriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor;
                var applicationEnumerated = applicationType as Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor;
                if (enumerated != null && applicationEnumerated != null)
                {
                    if (!SameElements(enumerated.Enumeration, applicationEnumerated.Enumeration))
                    {
                        enumerated.Enumeration.Update(applicationEnumerated.Enumeration);
                        warnings.Add("The values of enumeration " + enumerated.Enumeration.Name.DisplayName + " changed in the application.");
                    }
                }
                else if (!SameType(descriptor.DataTypeDescriptor, applicationType) && !(descriptor.DataTypeDescriptor is BitFieldsDescriptor))
                {
                    descriptor.SetDataTypeDescriptor(applicationType, _sidSpecDocument);
                    // The old type's limits may not fit the new one: the item gets the limits a
                    // new item of the application's parameter gets.
                    descriptor.Minimum = applicationDescriptor.Minimum;
                    descriptor.Maximum = applicationDescriptor.Maximum;
                    warnings.Add("The data type of parameter " + descriptor.Name.DisplayName + " changed in the application to " + applicationType + ".");
                }
            }
        }

        private static bool SameElements(Specification.Descriptors.EnumerationDescriptor enumeration,
            Obtanix.Sid.Descriptors.EnumerationDescriptor applicationEnumeration)
        {
            var elements = enumeration.Elements.Values.ToList();
            return elements.Count == applicationEnumeration.Elements.Count &&
                   applicationEnumeration.Elements.All(e => elements.Any(x => x.Name == e.Name && x.Value == e.Value));
        }

        /// <summary>
        /// An integer the user turned into an enumeration or bit fields keeps that form while its
        /// size and sign stay.
        /// </summary>
        private static bool SameType(IDataTypeDescriptor specType, IDataTypeDescriptor applicationType)
        {
            var specInteger = specType as IntegerDescriptor;
            var applicationInteger = applicationType as IntegerDescriptor;
            if (specInteger != null && applicationInteger != null)
            {
                return specInteger.Size == applicationInteger.Size && specInteger.IsSigned == applicationInteger.IsSigned;
            }
            return specType != null && applicationType != null && specType.GetType() == applicationType.GetType() &&
                   specType.ToString() == applicationType.ToString();
        }

        internal SidSpecDocument SidSpecDocument
        {
            get { return _sidSpecDocument; }
        }

        /// <summary>
        /// Every item of the application, to pick the project's items from.
        /// </summary>
        public ISidDocument AllItemsSidDocument
        {
            get { return _allItemsSidDocument; }
        }

        public string FileName
        {
            get { return _sidSpecDocument.FileName; }
        }

        public bool HasChanged
        {
            get { return _sidSpecDocument.HasChanged; }
        }

        /// <summary>
        /// True until the project has been saved once.
        /// </summary>
        public bool IsNewSpec
        {
            get { return _isNewSpec; }
        }

        public int SidSpecVersion
        {
            get { return _sidSpecDocument.SidSpecVersion; }
        }

        public void IncrementSidSpecVersion()
        {
            _sidSpecDocument.SidSpecVersion++;
        }

        public bool IsValid(IUserMessages messages)
        {
            return _sidSpecDocument.IsValid(messages);
        }

        public void Save()
        {
            _sidSpecDocument.Save(_allItemsSidDocument);
            _isNewSpec = false;
        }

        public void SaveAs(string fileName)
        {
            _sidSpecDocument.FileName = fileName;
            Save();
        }

        /// <summary>
        /// Writes the SID file next to the project, named by the application's identifier, and
        /// returns its name. A specification with errors is refused with them.
        /// </summary>
        public string WriteToSidFile()
        {
            var messages = new MessageList();
            if (!IsValid(messages))
            {
                throw new InvalidOperationException("The SID project has errors:" + Environment.NewLine +
                                                    string.Join(Environment.NewLine, messages.Errors));
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(FileName));
            string sidFileName = Path.Combine(directory, _allItemsSidDocument.Identifier.AsFilename);
            using (var writer = new SidFileWriter(sidFileName, _sidSpecDocument, new ServlinkHandleBuilder(_sidSpecDocument.ServlinkHandleFormat)))
            {
                writer.Write(_allItemsSidDocument);
            }
            return sidFileName;
        }

        private class MessageList : IUserMessages
        {
            internal readonly List<string> Errors = new List<string>();
            private int _warnings;

            public void AddError(string message) { Errors.Add(message); }
            public void AddWarning(string message) { _warnings++; }
            public bool ContainsMessages { get { return Errors.Count + _warnings > 0; } }
            public int ErrorCount { get { return Errors.Count; } }
        }
    }
}
