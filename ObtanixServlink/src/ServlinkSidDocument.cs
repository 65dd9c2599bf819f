using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The parameters of a device application as the device's symbol table lists them, for the SID
    /// builder: each variable is a parameter at its address, with the type its Servlink type code
    /// names, read only when the device monitors it. The application is identified as the device
    /// identifies it.
    /// </summary>
    public class ServlinkSidDocument : ObjectSidDocument
    {
        private const byte MonitorAccess = 1;

        private ServlinkSidDocument(ISession session)
            : base(session.ApplicationId.ToString(), session.IsLittleEndian)
        {
        }

        /// <summary>
        /// Reads the symbol table of the session's device. progress gets the number of variables
        /// and of those read so far, and returns true to stop; finished gets the document and the
        /// variables left out; error gets what went wrong.
        /// </summary>
        public static void CreateSidFromSymbolTable(ISession session, Func<uint, int, bool> progress, Action<ISidDocument, List<string>> finished, Action<string> error)
        {
            new ServlinkSidDocument(session).ReadSymbols((Session)session, 0, new List<string>(), progress, finished, error);
        }

        private void ReadSymbols(Session session, int index, List<string> warnings, Func<uint, int, bool> progress, Action<ISidDocument, List<string>> finished, Action<string> error)
        {
            var message = new Message(Command.ReadSymbols, null);
            message.Arguments.WriteUInt16((ushort)index);
            session.Execute(message, (int)Priority.High, reply =>
            {
                if (!reply.DidSucceed)
                {
                    error("The device's symbol table could not be read. " + reply.Describe() + ".");
                    return;
                }
                ushort total = reply.Data.ReadUInt16();
                int count = reply.Data.ReadUInt8();
                for (int i = 0; i < count; i++)
                {
                    string name = reply.ReadText();
                    uint address = reply.Data.ReadUInt32();
                    byte typeCode = reply.Data.ReadUInt8();
                    int byteCount = reply.Data.ReadUInt16();
                    bool readOnly = reply.Data.ReadUInt8() == MonitorAccess;
                    IDataTypeDescriptor dataType = DataType(typeCode, byteCount);
                    if (dataType == null)
                    {
                        warnings.Add("Variable " + name + " has a type (" + typeCode + ") the SID builder does not know; it was left out.");
                        continue;
                    }
                    AddParameter(name, address, dataType, readOnly);
                }
                index += count;
                if (progress != null && progress(total, index))
                {
                    return;
                }
                if (index < total && count > 0)
                {
                    ReadSymbols(session, index, warnings, progress, finished, error);
                }
                else
                {
                    finished(this, warnings);
                }
            });
        }

        /// <summary>
        /// The type whose Servlink type code this is, of the byte count given; null for one of
        /// no known type.
        /// </summary>
        private static IDataTypeDescriptor DataType(byte typeCode, int byteCount)
        {
            return Types(byteCount).FirstOrDefault(type => type.ByteCount == byteCount && TypeCode(type) == typeCode);
        }

        private static IEnumerable<IDataTypeDescriptor> Types(int byteCount)
        {
            if (byteCount == 1 || byteCount == 2 || byteCount == 4)
            {
                yield return new BooleanDescriptor(8 * byteCount);
            }
            foreach (int size in new[] { 8, 16, 32 })
            {
                yield return new IntegerDescriptor(size, true);
                yield return new IntegerDescriptor(size, false);
            }
            yield return new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            yield return new FixedRealDescriptor(8, 8);
            yield return new FixedRealDescriptor(16, 16);
            yield return new StringDescriptor(Encoding.ASCII, byteCount);
        }

        private static byte TypeCode(IDataTypeDescriptor type)
        {
            var stream = new MemoryDataStream(false, true);
            type.WriteServlinkTypeIdToStream(stream);
            return stream.EncodedData[0];
        }
    }
}
