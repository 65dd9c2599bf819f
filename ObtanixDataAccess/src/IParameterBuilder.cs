/*
 * Builds typed parameter objects from descriptors for a session. All builders except
 * EventStatusParameter also receive an IParameterDocument. IsCompatibleWithSession tests a
 * session, and IApplicationProtocolFactory exposes a builder as ParameterBuilder.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IParameterBuilder
    {
        IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session);
        ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession _session, IParameterDocument paramDocument);
        bool IsCompatibleWithSession(ISession session);
    }
}
