/*
 * Checks that a SID document exposes its sections other than parameters: security, non-volatile
 * saving and settings policies, XCP timing, groups, functions, event status, logic managers and
 * structures. Most tests open the shared test SID through SidDocumentTests.Open and read one
 * section inside a using block, so the document is disposed. One test instead edits the SID's text
 * and loads the result from a memory stream. That test needs the file at SidDocumentTests.SidPath
 * to read as text containing a SecurityProtocols element.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Tests.Sid
{
    /// <summary>
    /// The SID sections beyond parameters, from the same test SID.
    /// </summary>
    public class SidSectionsTests
    {
        [Test]
        public void Security()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                Assert.IsTrue(sid.SupportsSecurity);
                // The Servlink data-access descriptor names the password and level parameters;
                // this SID gives no random number parameter, so that descriptor reads as null
                // below.
                SecurityDescriptor security = sid.SecurityDescriptor;
                Assert.AreEqual(SecurityDescriptor.ServlinkAuthenticationTypes.DataAccess, security.ServlinkAuthenticationType);
                Assert.AreEqual(new[] { "Operator", "Service" }, security.SecurityLevels.Select(level => level.Name).ToArray());
                Assert.AreEqual(new ParameterName("Password"), security.ServlinkDASecurityDescriptor.PasswordDescriptor.Name);
                Assert.AreEqual(new ParameterName("Level"), security.ServlinkDASecurityDescriptor.LevelDescriptor.Name);
                Assert.IsNull(security.ServlinkDASecurityDescriptor.RandomNumberDescriptor);
                // The seed-and-key path is read from the XCP configuration, not from the security
                // descriptor.
                Assert.AreEqual("seedkey.dll", sid.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath);
                // Single throws unless SaveValues is listed exactly once, so this also checks
                // there are no duplicates.
                Assert.AreEqual(2, sid.CommandSecurityLevelDescriptors.Single(command => command.Name == "SaveValues").Level);
            }
        }

        [Test]
        public void PasswordSecurityAsTheSidWriterWritesIt()
        {
            string xml = File.ReadAllText(SidDocumentTests.SidPath);
            // end points past the closing tag, so the whole SecurityProtocols element is cut, tags
            // included; a missing opening tag gives -1 and Remove throws.
            int start = xml.IndexOf("<SecurityProtocols>"), end = xml.IndexOf("</SecurityProtocols>") + "</SecurityProtocols>".Length;
            // The replacement is a single SecurityProtocol element carrying only a Level, which
            // must yield Password authentication rather than DataAccess.
            xml = xml.Remove(start, end - start).Insert(start, "<SecurityProtocol Type=\"Servlink\"><Level Number=\"1\" Name=\"Tuner\" /></SecurityProtocol>");
            // The edited text is read back as UTF-8 bytes into a new SID, without touching the
            // file on disk.
            using (SidDocument sid = new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                Assert.AreEqual(SecurityDescriptor.ServlinkAuthenticationTypes.Password, sid.SecurityDescriptor.ServlinkAuthenticationType);
                Assert.AreEqual("Tuner", sid.SecurityDescriptor.SecurityLevels.Single().Name);
            }
        }

        [Test]
        public void NonVolatileProtocolSettingsPoliciesAndXcp()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                // A null here would make the later InvokeParameterDescriptor check fail with a
                // null reference instead of this message.
                Assert.IsNotNull(sid.PreSettingsLoadFunction, "read before any other part of the SID");
                Assert.AreEqual(NonVolatileProtocolType.NonVolatileGroup, sid.NonVolatileProtocol);
                // The cast to FunctionDescriptor reaches InvokeValue, an unsigned value, hence 5u.
                Assert.AreEqual(5u, ((FunctionDescriptor)sid.NonVolatileGroupSaveFunction).InvokeValue);
                Assert.AreEqual(new ParameterName("PrepareValues"), sid.NonVolatileGroupPrepareFunction.Name);
                // AreEquivalent ignores order, so the ids may come back as 3 then 0 or 0 then 3.
                CollectionAssert.AreEquivalent(new uint[] { 3, 0 }, sid.NonVolatileGroupIds);
                Assert.IsFalse(sid.AllowSettingsGroupCombinations);
                Assert.IsTrue(sid.EnforceStrictSettingsConversion);
                Assert.IsTrue(sid.AllowPartialSettingsCreation);
                Assert.AreEqual(new ParameterName("PreLoadInvoke"), sid.PreSettingsLoadFunction.InvokeParameterDescriptor.Name);
                Assert.AreEqual(2u, sid.PostSettingsLoadFunction.InvokeValue);
                // TimeSpans are compared through TotalMilliseconds, so each must be a whole 250,
                // 20 or 5000 ms.
                Assert.AreEqual(250, sid.XcpApplicationProtocolConfiguration.MaxResponseTime.TotalMilliseconds);
                Assert.AreEqual(20, sid.XcpApplicationProtocolConfiguration.MinBusyDelay.TotalMilliseconds);
                Assert.AreEqual(5000, sid.XcpApplicationProtocolConfiguration.MaxProgramStartTime.TotalMilliseconds);
            }
        }

        [Test]
        public void GroupsAndFunctions()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                Assert.IsTrue(sid.SupportsGroups);
                // GroupDescriptors is indexed by a plain string, while the function, event status
                // and logic sections take a ParameterName key.
                GroupDescriptor group = (GroupDescriptor)sid.GroupDescriptors["Basic"];
                Assert.AreEqual(new[] { new ParameterName("Pump.Speed"), new ParameterName("Pump.Mode") }, group.ParameterNames);

                FunctionDescriptor save = (FunctionDescriptor)sid.FunctionDescriptors[new ParameterName("SaveValues")];
                Assert.IsTrue(save.RequiresConformation);
                Assert.AreEqual("Busy", save.ErrorMessages[2]);
                // Each cast asserts the concrete descriptor class chosen for that function; a
                // different class throws InvalidCastException.
                Assert.AreEqual(new ParameterName("ResetResult"), ((LegacyFunction1Descriptor)sid.FunctionDescriptors[new ParameterName("Reset")]).ResultParameterDescriptor.Name);
                Assert.IsInstanceOf<LegacyFunction2Descriptor>(sid.FunctionDescriptors[new ParameterName("Clear")]);
                Assert.IsInstanceOf<LegacyFunction3Descriptor>(sid.FunctionDescriptors[new ParameterName("Store")]);
                MomentaryFunctionDescriptor jog = (MomentaryFunctionDescriptor)sid.FunctionDescriptors[new ParameterName("Jog")];
                // InvokeValue and DefaultValue come back as the strings "true" and "false", not
                // booleans.
                Assert.AreEqual(new object[] { "true", "false", 2f }, new object[] { jog.InvokeValue, jog.DefaultValue, jog.TimeoutTime });
            }
        }

        [Test]
        public void EventStatus()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                EventStatusDescriptor alarms = (EventStatusDescriptor)sid.EventStatusDescriptors[new ParameterName("Pump.Alarms")];
                Assert.AreEqual(new[] { "Id", "Text", "Time" }, alarms.Attributes.Select(attribute => attribute.Name).ToArray());
                // Index 1 is Text, the constant attribute whose per-event value the Overpressure
                // check reads.
                Assert.IsTrue(alarms.Attributes[1].IsConstant);
                // Single throws unless exactly one event has identifier 7 and it carries exactly
                // one constant.
                Assert.AreEqual("Overpressure", alarms.Events.Single(e => e.Identifier == 7).Constants.Single().AsString());
                Assert.AreEqual(new[] { "Acknowledge", "Acknowledge All" }, alarms.Commands.Select(command => command.Name).ToArray());
                // Only the second command applies to all events at once.
                Assert.IsTrue(alarms.Commands[1].IsCommandAll);
                Assert.IsFalse(alarms.IsSelectionSupported);
                Assert.AreEqual(9104u, alarms.StateCommunicationProperties.XcpAddress);
                Assert.AreEqual(1, alarms.ReadSecurityLevel);
            }
        }

        [Test]
        public void LogicManager()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                LogicManagerDescriptor logic = (LogicManagerDescriptor)sid.LogicManagerDescriptors[new ParameterName("Pump.Interlock")];
                // InputEnumerations is zero-based, so index 2 is the third input.
                Assert.AreEqual("Mode", logic.InputEnumerations[2].Name.DisplayName);
                // Every initial value is a string, the delay "150" included; its unit is read
                // separately.
                Assert.AreEqual(new[] { "Auto", "Not", "Or", "150" },
                    new[] { logic.InputSelector2InitialValue, logic.UnaryOperator2InitialValue, logic.BinaryOperator2InitialValue, logic.DelayOnInitialValue });
                Assert.AreEqual("s", logic.DelayUnits);
                Assert.IsTrue(logic.AllowSettingsCreationFromDefaultValues);
            }
        }

        [Test]
        public void Structures()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                StructureParameterDescriptor ramp = sid.StructureParameterDescriptors[new ParameterName("Pump.RampUp")];
                Assert.AreEqual(new[] { "Rate", "Enabled" }, ramp.Fields.Select(field => field.Name).ToArray());
                // ExtractFieldValue takes field 1, Enabled, out of the structure's packed initial
                // value.
                Assert.AreEqual("True", ramp.DataType.ExtractFieldValue(ramp.InitialValue, 1).AsString());
                // Each field is also reachable as a parameter named by the structure name plus the
                // field name.
                StructureFieldParameterDescriptor rate = (StructureFieldParameterDescriptor)SidDocumentTests.Parameter(sid, "Pump.RampUp.Rate");
                Assert.AreEqual(new object[] { 0, "rpm/s", "2.5" }, new object[] { rate.Index, rate.Units, rate.InitialValue.AsString() });
                // ByteCount is the size of the whole packed structure, both fields together.
                Assert.AreEqual(5, ramp.DataType.ByteCount);
            }
        }
    }
}
