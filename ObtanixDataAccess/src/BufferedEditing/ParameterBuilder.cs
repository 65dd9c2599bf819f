using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    /// <summary>
    /// Builds the parameters of a buffered-editing document: each over an editable copy of the
    /// same parameter of the online document, so edits stay in the copy until the document's
    /// writer copies them to the device. Event lists are not edited; the online ones are shared.
    /// </summary>
    public class ParameterBuilder : IParameterBuilder
    {
        private readonly IParameterDocument _onlineDocument;

        public ParameterBuilder(IParameterDocument onlineDocument)
        {
            _onlineDocument = onlineDocument;
        }

        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            IBasicParameter online = _onlineDocument.Parameter(descriptor);
            var cache = new BufferedValueCache(session, online, () => online.IsValued ? online.TextValue : null,
                                               descriptor.ReadSecurityLevel, descriptor.WriteSecurityLevel);
            return new BasicParameter(cache, descriptor, paramDocument);
        }

        /// <summary>
        /// The online array gives its values in user units; the copy holds them in device units.
        /// </summary>
        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            IArrayParameter online = _onlineDocument.GetArrayParameter(descriptor.Name);
            IArrayDescriptor arrayDescriptor = (IArrayDescriptor)descriptor.DataTypeDescriptor;
            var cache = new ArrayParameterValueCache(session, online, () => online.IsValued ? arrayDescriptor.UserToDevice(online.TextValue) : null,
                                                     descriptor.ReadSecurityLevel, descriptor.WriteSecurityLevel);
            return new ArrayParameter(cache, descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return _onlineDocument.GetEventStatusParameter(descriptor.Name);
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new LogicManagerParameter(new LogicManagerParameterValueCache(session, descriptor, _onlineDocument), descriptor, paramDocument.ParameterWriteScheduler);
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            StructureParameter online = _onlineDocument.GetStructureParameter(descriptor.Name);
            var cache = new BufferedValueCache(session, online, () => online.IsValued ? online.TextValue : null,
                                               descriptor.ReadSecurityLevel, descriptor.WriteSecurityLevel);
            return new StructureParameter(cache, descriptor, paramDocument.ParameterWriteScheduler);
        }

        /// <summary>
        /// The buffer serves the online document's session only.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return session == _onlineDocument.Session;
        }
    }
}
