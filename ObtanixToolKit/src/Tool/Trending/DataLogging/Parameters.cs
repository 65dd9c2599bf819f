namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// The parameters of a .wlog file by the ids its blocks use. The table is written at the end of
    /// the file (Int32 count, then per parameter: Int32 id, device name, escaped parameter name),
    /// and every id handed out is also appended at once to the recovery file (same entry form), so
    /// the table of a file left without its end can be rebuilt (Recover).
    /// </summary>
    internal class Parameters
    {
        private readonly Dictionary<ToolParameterName, int> _ids = new Dictionary<ToolParameterName, int>();
        private readonly Dictionary<int, ToolParameterName> _names = new Dictionary<int, ToolParameterName>();
        private readonly BinaryWriter _recoveryWriter;

        public Parameters(BinaryReader reader, BinaryWriter recoveryWriter, Header header)
        {
            _recoveryWriter = recoveryWriter;
            // The ids handed out from now on follow those the recovery file holds already.
            if (recoveryWriter != null)
            {
                recoveryWriter.BaseStream.Seek(0, SeekOrigin.End);
            }
            if (header.ParameterInfoLocation != 0)
            {
                reader.BaseStream.Position = header.ParameterInfoLocation;
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    Add(reader);
                }
            }
        }

        private Parameters()
        {
        }

        public bool Contains(ToolParameterName name)
        {
            return _ids.ContainsKey(name);
        }

        /// <summary>
        /// The id of the parameter, or -1 when it has none yet.
        /// </summary>
        public int GetParameterId(ToolParameterName name)
        {
            int id;
            return _ids.TryGetValue(name, out id) ? id : -1;
        }

        public int CreateParameterId(ToolParameterName name)
        {
            int id = _names.Count;
            Add(id, name);
            if (_recoveryWriter != null)
            {
                WriteEntry(_recoveryWriter, id, name);
                _recoveryWriter.Flush();
            }
            return id;
        }

        public ToolParameterName GetParameterName(int id)
        {
            ToolParameterName name;
            return _names.TryGetValue(id, out name) ? name : null;
        }

        /// <summary>
        /// Writes the table where the writer stands and points the header at it.
        /// </summary>
        public void Write(BinaryWriter writer, Header header)
        {
            long location = writer.BaseStream.Position;
            writer.Write(_names.Count);
            foreach (KeyValuePair<int, ToolParameterName> entry in _names)
            {
                WriteEntry(writer, entry.Key, entry.Value);
            }
            writer.Flush();
            header.ParameterInfoLocation = location;
        }

        /// <summary>
        /// The parameters named in a recovery file; a cut-short last entry is left out.
        /// </summary>
        public static Parameters Recover(BinaryReader recoveryReader)
        {
            var parameters = new Parameters();
            try
            {
                while (recoveryReader.BaseStream.Position < recoveryReader.BaseStream.Length)
                {
                    parameters.Add(recoveryReader);
                }
            }
            catch (EndOfStreamException)
            {
            }
            return parameters;
        }

        private void Add(BinaryReader reader)
        {
            int id = reader.ReadInt32();
            string deviceName = reader.ReadString();
            string parameterName = reader.ReadString();
            Add(id, new ToolParameterName(deviceName.Length == 0 ? null : new DeviceName(deviceName), new ParameterName(parameterName)));
        }

        private void Add(int id, ToolParameterName name)
        {
            _ids[name] = id;
            _names[id] = name;
        }

        private static void WriteEntry(BinaryWriter writer, int id, ToolParameterName name)
        {
            writer.Write(id);
            writer.Write(name.DeviceName != null ? name.DeviceName.DefaultName : string.Empty);
            writer.Write(name.ParameterName.EscapedName);
        }
    }
}
