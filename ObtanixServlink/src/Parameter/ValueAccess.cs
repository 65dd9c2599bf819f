using System;
using Obtanix.Servlink.Request;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Reads and writes a parameter's bytes at its Servlink handle, in the byte order its SID
    /// gives.
    /// </summary>
    internal static class ValueAccess
    {
        /// <summary>
        /// Null when the session is not a Servlink one or the parameter has no Servlink handle.
        /// </summary>
        public static IDisposable Read(DataAccess.ISession session, ParameterDescriptor descriptor, int offset, int count, int priority, Action<DataStream> finished)
        {
            Message message = Request(session, descriptor, Command.Read, offset);
            if (message == null)
            {
                return null;
            }
            message.Arguments.WriteUInt16((ushort)count);
            bool isLittleEndian = !session.SidDocument.IsMostSignificantByteFirst;
            return ((Session)session).Execute(message, priority,
                reply => finished(reply.DidSucceed ? new MemoryDataStream(reply.RemainingBytes, isLittleEndian, true) : null));
        }

        /// <summary>
        /// Null when the session is not a Servlink one or the parameter has no Servlink handle.
        /// </summary>
        public static IDisposable Write(DataAccess.ISession session, ParameterDescriptor descriptor, int offset, Action<DataStream> writeValue, int priority, Action<bool> finished)
        {
            Message message = Request(session, descriptor, Command.Write, offset);
            if (message == null)
            {
                return null;
            }
            var value = new MemoryDataStream(!session.SidDocument.IsMostSignificantByteFirst, true);
            writeValue(value);
            message.Arguments.WriteBytes(value.EncodedData);
            return ((Session)session).Execute(message, priority, reply => finished(reply.DidSucceed));
        }

        private static Message Request(DataAccess.ISession session, ParameterDescriptor descriptor, Command command, int offset)
        {
            uint? handle = descriptor.CommunicationProperties?.ServlinkHandle;
            if (!(session is Session) || session.SidDocument == null || !handle.HasValue)
            {
                return null;
            }
            var message = new Message(command, null);
            message.Arguments.WriteUInt32(handle.Value);
            message.Arguments.WriteUInt16((ushort)offset);
            return message;
        }
    }
}
