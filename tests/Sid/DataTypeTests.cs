/*
 * Checks the data type descriptors that turn text values into device bytes and back. The types
 * covered are integer, fixed-point, float, boolean, string, enumerations from the test SID,
 * structures and arrays. Write and Read pass one value through a MemoryDataStream in each
 * direction, so the tests compare raw bytes. Other tests cover parse limits, partial input while
 * typing, percentage stepping, and binary serialization of descriptors taken from
 * SidDocumentTests.Open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Tests.Sid
{
    public class DataTypeTests
    {
        private static byte[] Write(IDataTypeDescriptor type, string value)
        {
            MemoryDataStream stream = new MemoryDataStream(false, true);
            type.WriteValueToStream(new TextValue(value), stream);
            return stream.EncodedData;
        }

        private static string Read(IDataTypeDescriptor type, params byte[] data)
        {
            return type.ReadValueFromStream(new MemoryDataStream(data, false, true)).AsString();
        }

        [Test]
        public void ValuesInDeviceMemory()
        {
            // -2 in 16-bit two's complement is 0xFFFE, written high byte first. Read as unsigned,
            // the same bytes give 65534.
            Assert.AreEqual(new byte[] { 0xFF, 0xFE }, Write(new IntegerDescriptor(16, true), "-2"));
            Assert.AreEqual("65534", Read(new IntegerDescriptor(16, false), 0xFF, 0xFE));
            // In 8.8 fixed point, 1.5 × 256 = 384 = 0x0180. 0xFF80 read as signed is -128, and
            // -128 / 256 = -0.5.
            Assert.AreEqual(new byte[] { 0x01, 0x80 }, Write(new FixedRealDescriptor(8, 8), "1.5"));
            Assert.AreEqual("-0.5", Read(new FixedRealDescriptor(8, 8), 0xFF, 0x80));
            // The IEEE single-precision value of 1.5 is 0x3FC00000.
            Assert.AreEqual(new byte[] { 0x3F, 0xC0, 0, 0 }, Write(new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single), "1.5"));
            Assert.AreEqual(new byte[] { 0, 1 }, Write(new BooleanDescriptor(16), "True"));
            // The string fills its four bytes with zeros after 'P' and '1', and reading gives back
            // "P1" without the padding.
            Assert.AreEqual(new byte[] { 0x50, 0x31, 0, 0 }, Write(new StringDescriptor(System.Text.Encoding.ASCII, 4), "P1"));
            Assert.AreEqual("P1", Read(new StringDescriptor(System.Text.Encoding.ASCII, 4), 0x50, 0x31, 0, 0));
            // 256 is one past the 8-bit unsigned maximum of 255, so writing it throws instead of
            // wrapping.
            Assert.Throws<OverflowException>(() => Write(new IntegerDescriptor(8, false), "256"));
        }

        [Test]
        public void EnumeratedValuesAreNames()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                IDataTypeDescriptor mode = SidDocumentTests.Parameter(sid, "Pump.Mode").DataTypeDescriptor;
                // Names map to their positions: Off is 0, Manual is 1 and Auto is 2. A number with
                // no name reads back as its digits but is not accepted as input.
                Assert.AreEqual(new byte[] { 2 }, Write(mode, "Auto"));
                Assert.AreEqual("Manual", Read(mode, 1));
                Assert.AreEqual("9", Read(mode, 9));
                Assert.IsTrue(mode.CanParse(new TextValue("Off")));
                Assert.IsFalse(mode.CanParse(new TextValue("9")));
                // ConvertToPrimitive turns a name into the enumeration's numeric value.
                Assert.AreEqual(1, ((EnumerationConvertible)((IBasicDataTypeDescriptor)mode).ConvertToPrimitive(new TextValue("Manual"))).ToInt32(null));
            }
        }

        [Test]
        public void NumbersTheTypesHold()
        {
            IntegerDescriptor int8 = new IntegerDescriptor(8, true);
            Assert.IsTrue(int8.CanParse(new TextValue("-128")));
            Assert.IsFalse(int8.CanParse(new TextValue("128")));
            Assert.IsFalse(int8.CanParse(new TextValue("1.5")));
            // The default maximum of a signed 8-bit type is 127.
            Assert.AreEqual("127", int8.DefaultMaximumRangeLimit().ConstantValue.AsString());
            FloatDescriptor single = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            // The single type's own maximum parses, while 1e39 is beyond the single range of about
            // 3.4e38.
            Assert.IsTrue(single.CanParse(single.DefaultMaximumRangeLimit().ConstantValue));
            Assert.IsFalse(single.CanParse(new TextValue("1e39")));
            // 0.1 is accepted even though 0.1 × 256 = 25.6 is not a whole number.
            Assert.IsTrue(new FixedRealDescriptor(8, 8).CanParse(new TextValue("0.1")));
            // While typing, a lone minus sign is valid for an integer but "1." is not. For a float
            // in the German culture, the decimal comma is accepted.
            Assert.IsTrue(int8.IsPartialInputValid(new TextValue("-")));
            Assert.IsFalse(int8.IsPartialInputValid(new TextValue("1.")));
            Assert.IsTrue(single.IsPartialInputValid(new TextValue("1,", CultureInfo.GetCultureInfo("de-DE"))));
        }

        [Test]
        public void IncrementStepsByCappedPercentage()
        {
            IntegerDescriptor int16 = new IntegerDescriptor(16, true) { MaximumPercentageChange = 10 };
            // With a 10 percent cap, a request of 50 from 200 steps by 200 × 10% = 20. From 0 the
            // percentage gives nothing, yet the result is 1, so here the step is at least one
            // unit.
            Assert.AreEqual("220", int16.Increment(new TextValue("200"), null, CultureInfo.InvariantCulture, 50));
            Assert.AreEqual("1", int16.Increment(new TextValue("0"), null, CultureInfo.InvariantCulture, 5));
            // No cap is set on the double. 1.5 minus 10 percent is 1.35, shown with format 0.00 in
            // the German culture as 1,35.
            Assert.AreEqual("1,35", new FloatDescriptor(FloatDescriptor.PrecisionEnum.Double).Decrement(new TextValue("1.5"), "0.00", CultureInfo.GetCultureInfo("de-DE"), 10));
            // 15 / 2 = 7.5 comes back as 8 for the 16-bit integer.
            Assert.AreEqual("8", int16.Divide(new TextValue("15"), null, CultureInfo.InvariantCulture, new TextValue("2")));
        }

        [Test]
        public void StructureArraysReadAsOneValuePerElement()
        {
            // A structure of a signed 32-bit field and an unsigned 16-bit field takes 6 bytes, so
            // two elements take the 12 in the stream.
            StructureDescriptor structure = new StructureDescriptor(new IDataTypeDescriptor[] { new IntegerDescriptor(32, true), new IntegerDescriptor(16, false) });
            ArrayDescriptor array = new ArrayDescriptor(structure, 2);
            MemoryDataStream stream = new MemoryDataStream(new byte[] { 0, 0, 0, 7, 0, 1, 0, 0, 0, 8, 0, 2 }, false, true);
            List<TextValue> read = new List<TextValue>();
            // Reading loops until the stream is used up, however much each call consumes.
            while (stream.Position < stream.Length)
            {
                read.Add(array.ReadValueFromStream(stream));
            }
            IList<TextValue> events = array.ExtractValues(new TextValue(read.ToArray()));
            // Each element reads as its fields joined by a space: 7 and 1, then 8 and 2.
            Assert.AreEqual(new[] { "7 1", "8 2" }, events.Select(e => e.ToString()).ToArray());
            Assert.AreEqual(12, array.ByteCount);
        }

        [Test]
        public void DescriptorsSurviveBinarySerialization()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                foreach (object descriptor in new object[] { SidDocumentTests.Parameter(sid, "Pump.Mode"), sid.ArrayDescriptors[new ParameterName("Pump.Curve")],
                    SidDocumentTests.Parameter(sid, "Pump.RampUp.Rate"), sid.EventStatusDescriptors[new ParameterName("Pump.Alarms")] })
                {
                    MemoryStream stream = new MemoryStream();
                    // Each descriptor is serialized and read back from the same stream. The test
                    // checks equality, not identity.
                    formatter.Serialize(stream, descriptor);
                    stream.Position = 0;
                    Assert.AreEqual(descriptor, formatter.Deserialize(stream));
                }
            }
        }
    }
}
