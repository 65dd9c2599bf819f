using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;

using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using EventStatusDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;

namespace Obtanix.ToolKit.SidBuilder.SidWriter
{
    /// <summary>
    /// Writes .SPC files.
    /// </summary>
    internal class SidProjectWriter : SidFileWriter
    {
        /// <summary>
        /// Stores the cast version of the document written to by this object so we can access its SidSpecVersion
        /// and ServlinkHandleFormat.
        /// </summary>
        private SidSpecDocument _sidSpecDocument;

        /// <summary>
        /// Set by Write. WriteDocumentTypeDeclaration reads its Identifier, so that method throws
        /// NullReferenceException if it runs before Write.
        /// </summary>
        private ISidDocument _sidDocument;

        /// <summary>
        /// Initializes a file writer that writes the given SidDocument to the file designated by its file name.
        /// The file writer uses a handle builder with an unspecified handle format.
        /// </summary>
        /// <param name="sidSpecDocument">The SidDocument to write.</param>
        public SidProjectWriter(SidSpecDocument sidSpecDocument)
            : base(sidSpecDocument.FileName, sidSpecDocument, new ServlinkHandleBuilder(ServlinkHandleBuilder.HandleFormat.Unspecified))
        {
            // The spec document supplies description, version, compatibility flag, handle format
            // and groups. The Identifier comes from the document passed to Write, which need not
            // be this one.
            _sidSpecDocument = sidSpecDocument;
        }

        /// <summary>
        /// Write using the provided <see cref="ISidDocument"/>.
        /// </summary>
        /// <param name="sidDocument">The <see cref="ISidDocument"/> to use when writing.</param>
        public override void Write(ISidDocument sidDocument)
        {
            // Stored before base.Write, so the overrides it reaches find the document set.
            _sidDocument = sidDocument;

            base.Write(sidDocument);
        }

        /// <summary>
        /// Private helper method for beginning the document being written out.
        /// </summary>
        protected override void WriteDocumentTypeDeclaration()
        {
            // The root element is opened here but not closed. Everything written afterwards
            // becomes its content until the matching WriteEndElement.
            _fileWriter.WriteStartDocument();
            _fileWriter.WriteStartElement("ServiceInterfaceDefinitionSpecification");
            // Declares the xsi prefix used by the schema-location attribute below.
            _fileWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            _fileWriter.WriteAttributeString("Identifier", _sidDocument.Identifier.ToString());
            _fileWriter.WriteAttributeString("ApplicationDescription", _sidSpecDocument.ApplicationDescription);
            _fileWriter.WriteAttributeString("xsi:noNamespaceSchemaLocation", "SidSpec17.xsd");
            // XmlConvert gives culture-invariant text, so the version does not depend on the
            // current culture's number format.
            _fileWriter.WriteAttributeString("Version", XmlConvert.ToString(_sidSpecDocument.SidSpecVersion));
            // Written only when true, so the attribute always reads "true" when present. Readers
            // must take a missing attribute as false.
            if (_sidSpecDocument.StrictSpecificationCompatibility)
            {
                _fileWriter.WriteAttributeString("StrictSpecificationCompatibility", XmlConvert.ToString(
                        _sidSpecDocument.StrictSpecificationCompatibility));
            }
        }

        /// <summary>
        /// Helper method to handle writing the Servlink properties part of the header.  This is extracted so that derived classes can
        /// overload it.
        /// </summary>
        protected override void WriteServlinkProperties()
        {
            _fileWriter.WriteStartElement("ServlinkProperties");
            // Taken from the spec document, not from the Unspecified handle builder given to the
            // base class.
            _fileWriter.WriteAttributeString("HandleFormat", _sidSpecDocument.ServlinkHandleFormat.ToString());
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Communication properties are not written to the specification file.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="access">The access.</param>
        protected override void WriteCommunicationProperties(IParameterDescriptor descriptor, AccessType access)
        {
        }

        /// <summary>
        /// Write the enumeration modeled in thes descriptor.
        /// </summary>
        /// <param name="enumerationDescriptor">The descriptor to use to write the specification data.</param>
        protected override void WriteEnumerationDescriptor(Specification.Descriptors.EnumerationDescriptor enumerationDescriptor)
        {
            enumerationDescriptor.WriteSidSpec(_fileWriter);
        }

        /// <summary>
        /// Method that allows derived classes control over writing memeber descriptor's parts which are unique to the writer's type.
        /// </summary>
        /// <param name="elementDesc">The elementDescriptor to use when writing the data.</param>
        protected override void WriteMultiParamElementName(MultiParamArrayElementDescriptor elementDesc)
        {
            // The escaped form is written, so names are stored exactly as the escaped parameter
            // names elsewhere in the file.
            _fileWriter.WriteAttributeString("Name", elementDesc.Name.EscapedName);
        }

        /// <summary>
        /// Method to handle writing out the group list.
        /// </summary>
        protected override void WriteGroups()
        {
            // Groups appear in the dictionary's enumeration order. A group without parameters
            // still writes an empty Group element.
            foreach (GroupDescriptor group in _sidSpecDocument.GroupDescriptors.Values)
            {
                _fileWriter.WriteStartElement("Group");
                _fileWriter.WriteAttributeString("Name", group.Name);
                _fileWriter.WriteAttributeString("Type", group.Type.ToString());

                foreach (ParameterName name in group.ParameterNames)
                {
                    _fileWriter.WriteElementString("Parameter", name.EscapedName);
                }

                _fileWriter.WriteEndElement(); // group
            }
        }

        /// <summary>
        /// Virtual method overloaded by derived classes to handle <see cref="EventStatusDescriptor"/> <Event> array references.
        /// </summary>
        /// <param name="eventStatusDescriptor">The event descriptor that may contain an Event array name.</param>
        protected override void WriteEventStatusEventsArrayReference(EventStatusDescriptor eventStatusDescriptor)
        {
        }

        /// <summary>
        /// Virtual method overloaded by derived classes to handle <see cref="EventStatusDescriptor"/> a listed role parameter.
        /// </summary>
        /// <param name="parameterRole">The role of the parameter serving as the reference.  Used to disambiguate between
        /// derived and direct output.</param>
        /// <param name="parametername">Name of the parameter.</param>
        protected override void WriteEventStatusParameterReference(string parameterRole, ParameterName parametername)
        {
            // A null or empty name writes no element at all, rather than an element with an empty
            // ParameterName.
            if (parametername == null || string.IsNullOrEmpty(parametername.EscapedName))
            {
                return;
            }
            _fileWriter.WriteStartElement(parameterRole);
            _fileWriter.WriteAttributeString("ParameterName", parametername.EscapedName);
            _fileWriter.WriteEndElement(); // Event Name
        }

        /// <summary>
        /// Virtual method overloaded by derived classes to handle <see cref="EventStatusDescriptor"/> <CommandCommunicationProperties>
        /// parameter reference.
        /// </summary>
        /// <param name="parametername">Name of the parameter.</param>
        protected override void WriteEventStatusCommandParameterReference(ParameterName parametername)
        {
            // Same element shape as role references, with a fixed element name. A missing name
            // again writes nothing.
            WriteEventStatusParameterReference("CommandCommunicationProperties", parametername);
        }
    }
}
