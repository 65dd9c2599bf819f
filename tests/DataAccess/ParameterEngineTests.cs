/*
 * Each test opens a ParameterDocument from Engine.sid over a fresh fake device and checks one
 * engine rule through its parameters. The rules cover reads and writes, read-only access, range
 * and string limits, limits taken from other parameters, monotonic and scaled arrays, the write
 * queue, computed parameters and buffered editing. Unless a test sets Deferred, the device answers
 * inside each call, so assertions can follow the call directly; deferred tests drive replies with
 * Reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using static Obtanix.Tests.DataAccess.Engine;

namespace Obtanix.Tests.DataAccess
{
    /// <summary>
    /// The rules of the parameter engine, through a ParameterDocument over the fake device.
    /// </summary>
    public class ParameterEngineTests
    {
        /// <summary>
        /// Invariant culture makes "2000" or "-1" parse the same on every machine.
        /// </summary>
        private static TextValue Value(string text) => new TextValue(text, CultureInfo.InvariantCulture);

        [Test]
        public void ReadsAndWritesAScalarThroughTheDocument()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            IBasicParameter speed = Read(document.Parameter(Name("Pump.Speed")));
            Assert.AreEqual("1500", speed.ValueAsString(null, CultureInfo.InvariantCulture));
            // The document returns the same instance for the same name.
            Assert.AreSame(speed, document.Parameter(Name("Pump.Speed")));

            bool? written = null;
            speed.WriteValue(Value("2000"), succeeded => written = succeeded);
            // The callback has already run, because the device answered inside WriteValue.
            Assert.IsTrue(written);
            Assert.AreEqual("2000", device.Memory["Pump.Speed"]);
            Assert.IsNull(document.Parameter(Name("Pump.Unknown")));
        }

        [Test]
        public void AReadOnlyParameterIsNotWriteableAndItsRowFollowsTheDevice()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            IBasicParameter pressure = Read(document.Parameter(Name("Pump.Pressure")));
            Assert.IsFalse(pressure.IsWriteable);
            var row = new Obtanix.ToolKit.Tool.TextRowDescriptor(new ToolParameterName(null, Name("Pump.Pressure")), pressure.Descriptor);
            Assert.IsTrue(row.ReadOnly && row.UpdateContinuously);
            // The write throws an Exception wrapping an InvalidOperationException, and the device
            // value is left unchanged.
            Assert.IsInstanceOf<InvalidOperationException>(Assert.Throws<Exception>(() => pressure.WriteValue(Value("99"), null)).InnerException);
            Assert.AreEqual("250", device.Memory["Pump.Pressure"]);
            Assert.IsTrue(document.Parameter(Name("Pump.Speed")).IsWriteable);
        }

        [Test]
        public void RangeConstraintsKeepValuesWithinInclusiveAndExclusiveLimits()
        {
            FakeDevice device;
            IBasicParameter speed = Read(OpenDocument(out device).Parameter(Name("Pump.Speed")));
            // The minimum 100 is inclusive and the maximum 3000 exclusive: 99 and 3000 fail, while
            // 100 and 2999 pass.
            Assert.IsTrue(speed.IsValidValue(Value("100")));
            Assert.IsFalse(speed.IsValidValue(Value("99")));
            Assert.IsTrue(speed.IsValidValue(Value("2999")));
            Assert.IsFalse(speed.IsValidValue(Value("3000")));
            Assert.AreEqual("Min: 100, Max: < 3000", speed.WriteConstraintString);

            // An out-of-range write throws before anything reaches the device.
            Assert.Throws<Exception>(() => speed.WriteValue(Value("3000"), null));
            Assert.AreEqual("1500", device.Memory["Pump.Speed"]);
        }

        [Test]
        public void ALimitTakenFromAnotherParameterWaitsForItsValueAndFollowsIt()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            // Deferral keeps the reads pending, so the constraint can be seen before its limit is
            // known.
            device.Deferred = true;
            IBasicParameter trip = Read(document.Parameter(Name("Pump.Trip")));
            // Set before Reply; reads happen at reply time, so 30 is the value read.
            device.Memory["Pump.Limit"] = "30";
            Assert.IsFalse(trip.WriteConstraint.IsReady());

            device.Reply();
            Assert.IsTrue(trip.IsValued);
            // The limit read from Pump.Limit is an inclusive minimum: 29 fails and 30 passes.
            Assert.IsFalse(trip.IsValidValue(Value("29")));
            Assert.IsTrue(trip.IsValidValue(Value("30")));

            device.Deferred = false;
            // With Deferred off the write completes at once, and the constraint already follows
            // the new limit of 50.
            document.Parameter(Name("Pump.Limit")).WriteValue(Value("50"), null);
            Assert.IsFalse(trip.IsValidValue(Value("30")));
        }

        [Test]
        public void AStringIsLimitedToTheBytesOfItsType()
        {
            FakeDevice device;
            IBasicParameter label = Read(OpenDocument(out device).Parameter(Name("Pump.Label")));
            Assert.IsTrue(label.IsValidValue(Value("ABCD")));
            // Four characters fit the label's type, but five do not.
            Assert.IsFalse(label.IsValidValue(Value("ABCDE")));
        }

        [Test]
        public void MonotonicArrayValuesStayBetweenTheirNeighboursAsTheyWillBe()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            IArrayParameter axis = Read(document.GetArrayParameter(Name("Pump.Axis")));
            Assert.IsTrue(axis.IsMonotonicRestricted);
            Assert.IsTrue(axis.IsValidValue(1, Value("60")));
            // 100 equals the right neighbour and fails; the last element accepts values up to 200
            // but not 201.
            Assert.IsFalse(axis.IsValidValue(1, Value("100")));
            Assert.IsFalse(axis.IsValidValue(0, Value("-1")));
            Assert.IsTrue(axis.IsValidValue(2, Value("200")));
            Assert.IsFalse(axis.IsValidValue(2, Value("201")));

            // 120 is above the stored right neighbour, but valid next to the 150 written with it.
            axis.WriteValues(1, new[] { Value("120"), Value("150") }, null);
            Assert.AreEqual("0 120 150", device.Memory["Pump.Axis"]);

            // 160 followed by 150 breaks the order within the written values, so ArgumentException
            // is thrown and nothing is written.
            Assert.Throws<ArgumentException>(() => axis.WriteValues(1, new[] { Value("160"), Value("150") }, null));
            // Two values from index 2 do not fit the three-element array.
            Assert.Catch(() => axis.WriteValues(2, new[] { Value("1"), Value("2") }, null));
            Assert.AreEqual("0 120 150", device.Memory["Pump.Axis"]);
        }

        [Test]
        public void AScaledArrayIsWrittenInDeviceUnitsAndReadInUserUnits()
        {
            FakeDevice device;
            IArrayParameter curve = Read(OpenDocument(out device).GetArrayParameter(Name("Pump.Curve")));
            Assert.AreEqual(new[] { "1", "6", "11" }, curve.FormattedValues(null, CultureInfo.InvariantCulture));

            curve.WriteValues(1, new[] { Value("21") }, null);
            // Only index 1 is written, in device units, while the whole array goes to the device
            // as one string.
            Assert.AreEqual("0 40 20", device.Memory["Pump.Curve"]);
        }

        [Test]
        public void WritesOfTheDocumentRunOneAtATimeUnlessTheyHoldTheRunningWritesLock()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            device.Deferred = true;
            var finished = new List<string>();
            document.Parameter(Name("Pump.Speed")).WriteValue(Value("200"), ok => finished.Add("Speed"));
            document.Parameter(Name("Pump.Limit")).WriteValue(Value("5"), ok => finished.Add("Limit"));
            // The Limit write waits behind the running Speed write, so only one request is out.
            Assert.AreEqual(1, device.PendingReplies);

            // A write made under the running write's lock goes out at once.
            document.Parameter(Name("Pump.Label")).WriteValue(Value("X"), ok => finished.Add("Label"), device.LastWriteLock);
            Assert.AreEqual(2, device.PendingReplies);

            device.Reply();
            // The first Reply finishes Speed and Label, which sends the queued Limit write; Limit
            // then waits for the next Reply.
            Assert.AreEqual(1, device.PendingReplies);
            device.Reply();
            Assert.AreEqual(new[] { "Pump.Speed=200", "Pump.Label=X", "Pump.Limit=5" }, device.Writes);
            Assert.AreEqual(new[] { "Speed", "Label", "Limit" }, finished);
        }

        [Test]
        public void AComputedParameterShowsItsBaseThroughTheExpressionAndWritesItInverted()
        {
            FakeDevice device;
            ParameterDocument document = OpenDocument(out device);
            IBasicParameter percent = Read(document.Parameter(Name("Pump.SpeedPercent")));
            Assert.IsTrue(percent.IsDerived);
            // 1500 shows as 75 and writing 50 stores 1000, a factor of 20 both ways. The base's
            // exclusive maximum of 3000 therefore becomes 150.
            Assert.AreEqual(75, percent.TextValue.AsDouble());

            percent.WriteValue(Value("50"), null);
            Assert.AreEqual("1000", device.Memory["Pump.Speed"]);
            Assert.AreEqual(50, percent.TextValue.AsDouble());

            // The base's exclusive maximum of 3000 is 150 here.
            Assert.IsTrue(percent.IsValidValue(Value("149")));
            Assert.IsFalse(percent.IsValidValue(Value("150")));
        }

        [Test]
        public void EditsOfABufferedDocumentReachTheDeviceOnlyThroughItsWriter()
        {
            FakeDevice device;
            ParameterDocument online = OpenDocument(out device);
            // The buffered document shares the online session, but its parameters go through the
            // online document instead of the device.
            var buffer = new ParameterDocument(null, online.Session, new Obtanix.DataAccess.BufferedEditing.ParameterBuilder(online), null, null, new ChangeStatus());
            IBasicParameter speed = Read(buffer.Parameter(Name("Pump.Speed")));
            Assert.AreEqual("1500", speed.TextValue.AsString());

            speed.WriteValue(Value("2500"), null);
            // The edit stays in the buffer; the device keeps 1500 until the writer runs.
            Assert.AreEqual("1500", device.Memory["Pump.Speed"]);
            Assert.IsTrue(buffer.HasChanged);

            bool finished = false;
            ParameterWriter writer = buffer.GetParameterWriter(online, () => finished = true, failure => Assert.Fail(failure));
            // Only the one changed parameter is queued for writing.
            Assert.AreEqual(1, writer.ParameterCount);
            writer.Start();
            // The writer finishes inside Start, because the device answers at once.
            Assert.IsTrue(finished);
            Assert.AreEqual("2500", device.Memory["Pump.Speed"]);
            buffer.ClearChanged();
            Assert.IsFalse(buffer.HasChanged);
        }
    }
}
