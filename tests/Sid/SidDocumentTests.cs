/*
 * Reads the Test.sid file through SidDocument and checks what it answers. The checks cover header
 * fields, parameter descriptors with ranges, access and communication data, enumerations,
 * constants, bit fields, computed parameters, arrays and lookup tables. Open, Parameter and
 * SidPath are internal so that DataTypeTests can build its enumeration and serialization cases on
 * the same file. Further tests write the file with gzip compression, break it in chosen places to
 * get a FormatException, and check that SidFileStore passes over a truncated copy in its folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Tests.Sid
{
    public class SidDocumentTests
    {
        /// <summary>
        /// The path is resolved against the test directory, so the file must sit in Sid/Data beside
        /// the test output.
        /// </summary>
        internal static readonly string SidPath = Path.Combine(TestContext.CurrentContext.TestDirectory, "Sid", "Data", "Test.sid");

        /// <summary>
        /// Reading all bytes into a MemoryStream leaves the file itself closed while the document
        /// is in use.
        /// </summary>
        internal static SidDocument Open() => new SidDocument(new MemoryStream(File.ReadAllBytes(SidPath)));

        /// <summary>
        /// Casts to ParameterDescriptor, the type whose members the tests assert on.
        /// </summary>
        internal static ParameterDescriptor Parameter(ISidDocument sid, string name) => (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName(name)];

        [Test]
        public void OpensTheGzipFileTheSidWriterWrites()
        {
            // A new GUID name keeps repeated runs from sharing the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sid");
            try
            {
                // Written as SidFileWriter writes: a FormattedStream header, then gzip XML.
                FileStream baseStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                // FormattedStream receives both the file stream and its gzip wrapper, and the XML
                // is written through it.
                GZipStream gzipStream = new GZipStream(baseStream, CompressionMode.Compress);
                XmlDocument document = new XmlDocument();
                document.Load(SidPath);
                using (XmlTextWriter writer = new XmlTextWriter(new FormattedStream(baseStream, gzipStream, FormattedStream.FormatTypes.GZip_Zip, 1), null))
                {
                    document.Save(writer);
                }
                // Opening by path must handle the header and the compression, and give the same
                // identifier and values as the plain XML.
                using (SidDocument sid = new SidDocument(path))
                {
                    Assert.AreEqual("PUMP-1.2", sid.Identifier.ToString());
                    Assert.AreEqual("1500", Parameter(sid, "Pump.Speed").InitialValue.AsString());
                    // The seed-and-key DLL path ends up in the folder of the opened file, here the
                    // temp folder.
                    Assert.AreEqual(Path.Combine(Path.GetDirectoryName(path), "seedkey.dll"), sid.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void AnswersHeader()
        {
            using (SidDocument sid = Open())
            {
                Assert.AreEqual("Pump Control Version-3", sid.Specification);
                Assert.AreEqual("PUMP-1.2.sid", sid.Identifier.AsFilename);
                Assert.AreEqual(4096u, sid.IdentifierAddress);
                Assert.AreEqual("Pump controller", sid.ApplicationDescription);
                Assert.IsFalse(sid.IsMostSignificantByteFirst);
                Assert.AreEqual("Sid17.xsd", sid.SidSchema);
            }
        }

        [Test]
        public void AnswersParameters()
        {
            using (SidDocument sid = Open())
            {
                ParameterDescriptor speed = Parameter(sid, "Pump.Speed");
                Assert.AreEqual(AccessType.ReadWrite, speed.Access);
                // Descriptor equality is by value: a newly built 16-bit unsigned IntegerDescriptor
                // matches the one read from the file.
                Assert.AreEqual(new IntegerDescriptor(16, false), speed.DataTypeDescriptor);
                Assert.AreEqual(5u, ((IntegerDescriptor)speed.DataTypeDescriptor).MaximumPercentageChange);
                Assert.AreEqual(new RangeLimitDescriptor(false, new TextValue("3000")), speed.Maximum);
                Assert.AreEqual("100", speed.Minimum.ConstantValue.AsString());
                // The second value, 8192, is the same number that Address returns below.
                Assert.AreEqual(new CommunicationProperties(33558528, 8192, null), speed.CommunicationProperties);
                Assert.AreEqual(8192u, speed.Address);
                // Reading is open at level 0, while writing needs level 1.
                Assert.AreEqual(new[] { 0, 1 }, new[] { speed.ReadSecurityLevel, speed.WriteSecurityLevel });
                Assert.AreEqual("rpm", speed.Units);
                Assert.AreEqual(3u, speed.NonVolatileGroupId);

                Assert.IsTrue(Parameter(sid, "Pump.Gain").IsHidden);
                Assert.AreEqual("1.5", Parameter(sid, "Pump.Gain").InitialValue.AsString());
                Assert.AreEqual("P1", Parameter(sid, "Pump.Label").InitialValue.AsString());
                Assert.AreEqual(8, Parameter(sid, "Pump.Pressure").DataTypeDescriptor.ByteCount);
                Assert.IsInstanceOf<BooleanDescriptor>(Parameter(sid, "Pump.Running").DataTypeDescriptor);
            }
        }

        [Test]
        public void EnumerationsConstantsAndBitFields()
        {
            using (SidDocument sid = Open())
            {
                EnumeratedIntegerDescriptor mode = (EnumeratedIntegerDescriptor)Parameter(sid, "Pump.Mode").DataTypeDescriptor;
                Assert.AreEqual(new[] { "Off", "Manual", "Auto" }, mode.Enumeration.Elements.Select(e => e.Name).ToArray());
                Assert.AreEqual("Auto", Parameter(sid, "Pump.Mode").InitialValue.AsString());
                // The enumeration's largest value, Auto = 2, is its default maximum.
                Assert.AreEqual("2", mode.DefaultMaximumRangeLimit().ConstantValue.AsString());

                ConstantDescriptor constant = (ConstantDescriptor)sid.ConstantDescriptors[new ParameterName("MaxSpeed")];
                Assert.AreEqual(3000, constant.Value.AsInt());

                ParameterDescriptor fault = Parameter(sid, "Pump.Status-Fault");
                // Status-Fault is a bit of Pump.Status, which is why it reports IsDerived.
                Assert.AreEqual(new ParameterName("Pump.Status"), ((IBitFieldDataTypeDescriptor)fault.DataTypeDescriptor).BaseParameterName);
                Assert.IsTrue(fault.IsDerived);
                Assert.AreEqual("True", fault.InitialValue.AsString());
                Assert.AreEqual("True", Parameter(sid, "Pump.Status-Ready").InitialValue.AsString());
            }
        }

        [Test]
        public void ComputedParameterTakesItsRangeFromItsBase()
        {
            using (SidDocument sid = Open())
            {
                ParameterDescriptor percent = Parameter(sid, "Pump.SpeedPercent");
                Assert.AreEqual(new ParameterName("Pump.Speed"), percent.ComputedBaseParameterName);
                Assert.IsInstanceOf<FloatDescriptor>(percent.DataTypeDescriptor);
                // Speed runs from 100 to 3000, and the percent limits 5 and 150 are both those
                // values times 1/20.
                Assert.AreEqual(new[] { 5.0, 150.0 }, new[] { percent.Minimum.ConstantValue.AsDouble(), percent.Maximum.ConstantValue.AsDouble() });
            }
        }

        [Test]
        public void ArraysAndLookupTables()
        {
            using (SidDocument sid = Open())
            {
                ParameterDescriptor curve = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("Pump.Curve")];
                ArrayDescriptor curveType = (ArrayDescriptor)curve.DataTypeDescriptor;
                Assert.AreEqual(new IntegerDescriptor(16, true), curveType.DeviceDataType);
                Assert.IsInstanceOf<FloatDescriptor>(curveType.DataTypeDescriptor);
                // The values fit user = device / 2 + 1: device 40 gives 21, and the int16 maximum
                // 32767 gives the 16384.5 checked below.
                Assert.AreEqual("21", curveType.DeviceToUser(new TextValue("40"), null, System.Globalization.CultureInfo.InvariantCulture).AsString());
                Assert.AreEqual("40", curveType.UserToDevice(new TextValue("21")).AsString());
                // The scaled limits are the device range mapped through the expression.
                Assert.AreEqual(16384.5, curve.Maximum.ConstantValue.AsDouble());
                // The curve's initial value holds three elements.
                Assert.AreEqual(3, curve.InitialValue.ElementCount);

                ParameterDescriptor axis = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("Pump.Axis")];
                Assert.AreEqual(4, ((IArrayDescriptor)axis.DataTypeDescriptor).Size);

                LookupTableDescriptor table = (LookupTableDescriptor)sid.LookupTableDescriptors[new ParameterName("Pump.Curve")];
                // AreSame requires the table to refer to the very descriptor object held in
                // ArrayDescriptors.
                Assert.AreSame(axis, table.IndexArrayDescriptors.Single());
                Assert.AreEqual(new ParameterName("Pump.Pressure"), table.InputParameterNames.Single());
                Assert.IsTrue(table.IsRangeIndexing);
                Assert.IsTrue(((IArrayDescriptor)axis.DataTypeDescriptor).IsMonotonicRestricted);
            }
        }

        [Test]
        public void ItemsWithMissingDependenciesAreDropped()
        {
            using (SidDocument sid = Open())
            {
                // Pump.Broken is left out. Pump.Offsets survives as an array, but its lookup table
                // is dropped.
                Assert.IsFalse(sid.ParameterDescriptors.Contains(new ParameterName("Pump.Broken")));
                Assert.IsFalse(sid.LookupTableDescriptors.Contains(new ParameterName("Pump.Offsets")));
                Assert.IsTrue(sid.ArrayDescriptors.Contains(new ParameterName("Pump.Offsets")));
            }
        }

        [TestCase("xsi:noNamespaceSchemaLocation=\"Sid17.xsd\"", "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\"")]
        [TestCase("Identifier=\"PUMP-1.2\"", "")]
        [TestCase("<Function Name=\"PrepareValues\"", "<Function Name=\"Other\"")]
        public void RejectsAnInvalidSid(string part, string replacement)
        {
            // Each case changes one spot in the XML: the schema name is replaced, the identifier
            // is removed, or a function is renamed.
            string xml = File.ReadAllText(SidPath).Replace(part, replacement);
            using (SidDocument sid = new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                // The document opens without error, and the FormatException comes on the first
                // query.
                Assert.Throws<FormatException>(() => sid.ParameterDescriptors.Contains(new ParameterName("Pump.Speed")));
            }
        }

        [Test]
        public void TheSidFileStorePassesOverAFileThatIsNotAValidSid()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(SidPath, Path.Combine(folder, "Pump.sid"));
                string xml = File.ReadAllText(SidPath);
                // Half of the text is not well-formed XML, so the store lists only the whole copy.
                File.WriteAllText(Path.Combine(folder, "Broken.sid"), xml.Substring(0, xml.Length / 2));
                var store = new SidFileStore(null, new[] { folder });
                Assert.AreEqual("PUMP-1.2", store.GetSidFileProperties().Single().Identifier.ToString());
                // The document is fetched by the listed identifier and disposed after use.
                using (ISidDocument sid = store.GetSidDocument(store.GetSidFileProperties()[0].Identifier))
                {
                    Assert.AreEqual("Pump Control Version-3", sid.Specification);
                }
            }
            finally
            {
                // Deleting recursively removes both written files along with the folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
