using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using SpecEventStatus = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using SpecEnumeratedInteger = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.Tests.SidBuilder
{
    /// <summary>
    /// The SID builder on a small object file (Data/Pump.out, built from Data/Pump.c with
    /// gcc -g -nostdlib -static -Wl,-N): the panels fill a project, the project is saved and opened
    /// again, and the SID written from it loads.
    /// </summary>
    public class SidBuilderTests
    {
        private static readonly string ObjectFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "SidBuilder", "Data", "Pump.out");
        private string _directory;
        private string _projectFile;

        [SetUp]
        public void SetUp()
        {
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            _projectFile = Path.Combine(_directory, "Pump.wsid_prj");
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(_directory, true);
        }

        private static ParameterDescriptor Parameter(ISidDocument sid, string name)
        {
            return (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName(name)];
        }

        /// <summary>
        /// Drops the items on a control of a panel as a drag from the parameter explorer does.
        /// </summary>
        private static void Drop(Control panel, string controlField, params object[] items)
        {
            var control = Field<Control>(panel, controlField);
            var args = new DragEventArgs(new DataObject(new ArrayList(items)), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            Invoke(control, "OnDragEnter", args);
            Assert.AreEqual(DragDropEffects.Copy, args.Effect, "the panel refused the drop");
            Invoke(control, "OnDragDrop", args);
        }

        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
        }

        private SidProjectDocument BuildProject()
        {
            var warnings = new List<string>();
            SidProjectDocument project = SidProjectDocument.Create(_projectFile, ObjectFile, warnings);
            Assert.IsTrue(project.IsNewSpec);
            ISidDocument all = project.AllItemsSidDocument;

            var itemsPanel = new ItemsPanel();
            itemsPanel.Initialize(all, project.SidSpecDocument);
            Drop(itemsPanel, "_delimitedNameTreeView", Parameter(all, "Speed"), Parameter(all, "Mode"), Parameter(all, "Limit.High"), Parameter(all, "Label"), Parameter(all, "Enabled"));

            // Enabled becomes an enumeration of the specification's own, through the data type editor.
            SpecItemDescriptor enabled = project.SidSpecDocument.ParameterDescriptors[new ParameterName("Enabled")];
            EnumerationDescriptor onOff;
            using (var typeEditor = new DataTypeDescriptorEditorForm(enabled.DataTypeDescriptor, project.SidSpecDocument))
            {
                Field<RadioButton>(typeEditor, "_enumerationRadioButton").Checked = true;
                onOff = Field<EnumerationPanel>(typeEditor, "_enumerationPanel").AddEnumeration(false);
                using (var editor = new EnumerationEditorForm(onOff, project.SidSpecDocument))
                {
                    Invoke(editor, "_addButton_Click", editor, EventArgs.Empty);
                    Invoke(editor, "_addButton_Click", editor, EventArgs.Empty);
                }
                Assert.IsTrue(Field<Button>(typeEditor, "_okButton").Enabled);
                enabled.DataType = new SpecItemDescriptor.DataTypeProperty(typeEditor.Descriptor);
            }
            // The item keeps its integer limits (0 to 255); the user sets them to the enumeration's
            // in the grid, or the SID could not name them.
            enabled.Minimum = onOff.MinimumRangeLimit;
            enabled.Maximum = onOff.MaximumRangeLimit;

            var groupsPanel = new GroupsPanel();
            groupsPanel.ItemAddedListener = itemsPanel.ItemAdded;
            groupsPanel.Initialize(project.SidSpecDocument, all);
            Invoke(groupsPanel, "_addButton_Click", groupsPanel, EventArgs.Empty);
            Drop(groupsPanel, "_groupsTreeView", Parameter(all, "Speed"), Parameter(all, "Running"));

            var functionsPanel = new FunctionsPanel();
            functionsPanel.Initialize(project.SidSpecDocument, all);
            Drop(functionsPanel, "_functionsListBox", Parameter(all, "ToolCmd"));

            var eventStatusPanel = new EventStatusPanel();
            eventStatusPanel.Initialize(project.SidSpecDocument, all);
            Drop(eventStatusPanel, "_eventStatusList", all.EventStatusDescriptors[new ParameterName("Alarms")]);
            var alarms = (SpecEventStatus)project.SidSpecDocument.EventStatusDescriptors[new ParameterName("Alarms")];
            alarms.StateCommunicationParameterName = new ParameterName("AlarmState");
            var overpressure = new Obtanix.ToolKit.SidBuilder.EventDescriptor { Identifier = 7, Description = "Overpressure" };
            alarms.Events.Add(overpressure);
            alarms.AddChangeConstantEntry(overpressure);

            Assert.IsTrue(project.HasChanged);
            return project;
        }

        [Test]
        public void ProjectFromAnObjectFileSavesOpensAgainAndWritesTheSid()
        {
            SidProjectDocument project = BuildProject();
            project.IncrementSidSpecVersion();
            project.Save();
            Assert.IsFalse(project.HasChanged);

            var warnings = new List<string>();
            SidProjectDocument reopened = SidProjectDocument.Create(_projectFile, ObjectFile, warnings);
            CollectionAssert.IsEmpty(warnings);
            Assert.IsFalse(reopened.IsNewSpec);
            Assert.IsFalse(reopened.HasChanged);
            Assert.AreEqual(1, reopened.SidSpecVersion);
            CollectionAssert.AreEquivalent(new[] { "Speed", "Mode", "Limit.High", "Label", "Enabled", "Running" },
                reopened.SidSpecDocument.ParameterDescriptors.Keys.Select(k => k.EscapedName));
            Assert.IsInstanceOf<SpecEnumeratedInteger>(reopened.SidSpecDocument.ParameterDescriptors[new ParameterName("Mode")].DataTypeDescriptor);

            string sidFile = reopened.WriteToSidFile();
            Assert.AreEqual(Path.Combine(_directory, "Pump.sid"), sidFile);
            using (var sid = new SidDocument(sidFile))
            {
                Assert.AreEqual("Pump", sid.Identifier.ToString());
                Assert.AreEqual("Pump Version-1", sid.Specification);
                var speed = Parameter(sid, "Speed");
                Assert.AreEqual(AccessType.ReadWrite, speed.Access);
                Assert.AreEqual(32, ((IntegerDescriptor)speed.DataTypeDescriptor).Size);
                // Format 2: write bit, type, then the 24-bit address from the object file.
                Assert.AreEqual(0x4000b8u, speed.CommunicationProperties.ServlinkHandle.Value & 0xffffff);
                var mode = (Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)Parameter(sid, "Mode").DataTypeDescriptor;
                CollectionAssert.AreEqual(new[] { "Off", "Manual", "Auto" }, mode.Enumeration.Elements.Select(e => e.Name));
                var enabled = (Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)Parameter(sid, "Enabled").DataTypeDescriptor;
                Assert.AreEqual("Enumeration1", enabled.Enumeration.Name.EscapedName);
                CollectionAssert.AreEqual(new[] { 0, 1 }, enabled.Enumeration.Elements.Select(e => e.Value));
                Assert.IsInstanceOf<FloatDescriptor>(Parameter(sid, "Limit.High").DataTypeDescriptor);
                Assert.AreEqual(16, ((StringDescriptor)Parameter(sid, "Label").DataTypeDescriptor).MaxSize);
                var group = (GroupDescriptor)sid.GroupDescriptors.Values.Cast<object>().Single();
                CollectionAssert.AreEqual(new[] { "Speed", "Running" }, group.ParameterNames.Select(n => n.EscapedName));
                Assert.IsNotNull(sid.FunctionDescriptors[new ParameterName("Function 1")]);
                var alarms = (Obtanix.Sid.Descriptors.EventStatusDescriptor)sid.EventStatusDescriptors[new ParameterName("Alarms")];
                CollectionAssert.AreEqual(new[] { "Severity", "Latched" }, alarms.Attributes.Select(a => a.Name));
                Assert.AreEqual(7, alarms.Events.Single().Identifier);
            }
        }
    
        [Test]
        public void AnInvalidProjectIsRefusedWithItsErrors()
        {
            SidProjectDocument project = BuildProject();
            project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")].InitialValue = new TextValue("fast");

            using (var errorsDialog = new SpecificationErrorsDialog())
            {
                Assert.IsFalse(project.IsValid(errorsDialog.UserMessages));
                Assert.AreEqual(1, errorsDialog.UserMessages.ErrorCount);
            }
            project.Save();
            var e = Assert.Throws<InvalidOperationException>(() => project.WriteToSidFile());
            StringAssert.Contains("Parameter Speed's initial value is not valid.", e.Message);
            Assert.IsFalse(File.Exists(Path.Combine(_directory, "Pump.sid")));
        }

        /// <summary>
        /// What Tasks.BuildSid relies on: opening a project with an object file that no longer
        /// matches it reports the differences and marks the project changed, and once saved the
        /// SID is built.
        /// </summary>
        [Test]
        public void ChangesTheObjectFileMakesAreReportedAndSaved()
        {
            SidProjectDocument project = BuildProject();
            var gone = new ParameterDescriptor("Gone", null, 0x10u, AccessType.ReadWrite, new IntegerDescriptor(16, false), null, null, null);
            project.SidSpecDocument.ParameterDescriptors.Add(gone.Name, new SpecItemDescriptor(gone, project.SidSpecDocument));
            project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")].DataType =
                new SpecItemDescriptor.DataTypeProperty(new IntegerDescriptor(16, true));
            project.Save();

            var warnings = new List<string>();
            SidProjectDocument reopened = SidProjectDocument.Create(_projectFile, ObjectFile, warnings);
            Assert.IsTrue(reopened.HasChanged);
            Assert.AreEqual(2, warnings.Count);
            StringAssert.Contains("Gone", warnings[0] + warnings[1]);
            Assert.IsFalse(reopened.SidSpecDocument.ParameterDescriptors.ContainsKey(gone.Name));
            Assert.AreEqual(32, ((IntegerDescriptor)reopened.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")].DataTypeDescriptor).Size);

            reopened.Save();
            using (var sid = new SidDocument(reopened.WriteToSidFile()))
            {
                Assert.IsNull(sid.ParameterDescriptors[gone.Name]);
                Assert.AreEqual(32, ((IntegerDescriptor)Parameter(sid, "Speed").DataTypeDescriptor).Size);
            }
        }

        [Test]
        public void ObjectFileGivesEachVariableItsTypeAndAddress()
        {
            var all = new ObjectSidDocument(ObjectFile);
            Assert.AreEqual("Pump", all.Identifier.ToString());
            var speed = Parameter(all, "Speed");
            Assert.AreEqual(0x4000b8u, speed.Address);
            Assert.IsTrue(((IntegerDescriptor)speed.DataTypeDescriptor).IsSigned);
            Assert.AreEqual(8, ((IntegerDescriptor)Parameter(all, "Enabled").DataTypeDescriptor).Size);
            Assert.IsInstanceOf<BooleanDescriptor>(Parameter(all, "Running").DataTypeDescriptor);
            Assert.AreEqual(FloatDescriptor.PrecisionEnum.Double, ((FloatDescriptor)Parameter(all, "Flow").DataTypeDescriptor).Precision);
            Assert.AreEqual(0x4000ecu, Parameter(all, "Limit.High").Address);
            Assert.AreEqual("PumpMode", ((Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)Parameter(all, "Mode").DataTypeDescriptor).Enumeration.Name.EscapedName);

            var alarms = (Obtanix.Sid.Descriptors.EventStatusDescriptor)all.EventStatusDescriptors[new ParameterName("Alarms")];
            CollectionAssert.AreEqual(new[] { "Identifier", "Severity", "Latched" }, alarms.Attributes.Select(a => a.Name));
            Assert.AreEqual(0x400100u, all.EventStatusAddress(alarms));

            Assert.Throws<InvalidDataException>(() => new ObjectSidDocument(Path.Combine(Path.GetDirectoryName(ObjectFile), "Pump.c")));
        }
    }
}
