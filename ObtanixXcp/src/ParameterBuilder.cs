/*
 * Builds parameter objects backed by an XCP Session. Basic and array parameters get value caches
 * bound to that session and descriptor, while event status parameters talk to the session
 * directly. Logic manager and structure parameters throw NotSupportedException. Each method casts
 * the session to Session and throws InvalidCastException for any other type.
 * IsCompatibleWithSession is the check that avoids that.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Xcp {
	internal class ParameterBuilder : IParameterBuilder {
		public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) {
			return new BasicParameter(new BasicParameterValueCache((Session) session, descriptor), descriptor, paramDocument);
		}

		public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) {
			return new ArrayParameter(new ArrayParameterValueCache((Session) session, descriptor), descriptor, paramDocument);
		}

		public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) {
			return new EventStatusParameter((Session) session, descriptor);
		}

		public ILogicManagerParameter LogicManagerParameter(Sid.LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument) {
			throw new NotSupportedException();
		}

		public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) {
			throw new NotSupportedException();
		}

		public bool IsCompatibleWithSession(ISession session) {
			return session is Session;
		}
	}
}
