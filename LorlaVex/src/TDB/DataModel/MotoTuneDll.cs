/*
 * Loads and saves a TDB file's VarDec list as XML through one shared serializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// A TDB file: the list of VarDecs, stored as XML.
    /// </summary>
    [XmlRoot("TDB")]
    public class MotoTuneDll
    {
        /// <summary>
        /// Built once and shared, since constructing an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(MotoTuneDll));

        [XmlArrayItem("VarDec")]
        public List<VarDec> VarDecs { get; set; } = new List<VarDec>();

        public static MotoTuneDll Load(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (MotoTuneDll)serializer.Deserialize(stream);
            }
        }

        public void Save(string path)
        {
            // File.Create replaces any existing file at path.
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, this);
            }
        }
    }
}
