/*
 * Creates the parameters a Servlink session supports: single values and arrays, each wrapped
 * around a value cache bound to the session and the parameter's descriptor. Every other parameter
 * kind throws NotSupportedException. Sessions are accepted only when they are Servlink Session
 * instances, which ValueAccess and MessageBasedSecurity cast to.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Builds the parameters of a Servlink session: single values and arrays at their handles.
    /// </summary>
    internal class ParameterBuilder : IParameterBuilder
    {
        /// <summary>
        /// Each parameter gets its own cache, so no two parameters share pending requests or
        /// values.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor descriptor, Obtanix.DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache(session, descriptor), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, Obtanix.DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new ArrayParameter(new ArrayParameterValueCache(session, descriptor), descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, Obtanix.DataAccess.ISession session)
        {
            // Event status lists are not handled by this protocol.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Logic manager and structure parameters are unsupported too.
        /// </summary>
        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, Obtanix.DataAccess.ISession session, IParameterDocument paramDocument)
        {
            throw new NotSupportedException();
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, Obtanix.DataAccess.ISession session, IParameterDocument paramDocument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only a Servlink Session passes, since the caches reach the device through casts to it.
        /// </summary>
        public bool IsCompatibleWithSession(Obtanix.DataAccess.ISession session)
        {
            return session is Session;
        }
    }
}
