using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.Tests.Servlink;
using Obtanix.Tests.ToolKit;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidBuilder;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.SidWriter;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using Obtanix.ToolKit.SidBuilder.Wizard;
using Obtanix.ToolKit.Wizard;
using SpecEventStatus = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using SpecEnumeratedInteger = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EnumerationDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumerationDescriptor;

namespace Obtanix.Tests.SidBuilder
{
    /// <summary>
    /// The SID builder's window on a small object file (Data/Pump.out, built from Data/Pump.c with
    /// gcc -g -nostdlib -static -Wl,-N) or on the Servlink device stand-in: its wizard makes the
    /// project, the panels fill it, the project is saved and opened again, and the SID written
    /// from it loads.
    /// </summary>
    public class SidBuilderTests
    {
        private static readonly string ObjectFile = Path.Combine(TestContext.CurrentContext.TestDirectory, "SidBuilder", "Data", "Pump.out");
        private string _directory;
        private string _projectFile;
        private SidBuilderForm _form;
        private readonly List<string> _shown = new List<string>();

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
            _form?.Dispose();
            _form = null;
            _shown.Clear();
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

        /// <summary>
        /// Runs the action while a user answers the windows it shows: each page of the wizard is
        /// given once to answerPage, then passed with Next where that is enabled; any other dialog
        /// to answerDialog, or else closed. What the wizard finished with and the captions of the
        /// dialogs closed are kept in _shown. A wizard still on its way after 20 seconds is cancelled.
        /// </summary>
        private void AsUser(Action action, Action<Control> answerPage = null, Func<Form, bool> answerDialog = null)
        {
            var answered = new HashSet<string>();
            DateTime end = DateTime.Now.AddSeconds(20);
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    var wizard = top as WizardUI;
                    if (wizard == null)
                    {
                        if (top != null && (answerDialog == null || !answerDialog(top)))
                        {
                            _shown.Add(top.Text);
                            top.Close();
                        }
                        return;
                    }
                    Control page = wizard.CurrentPanel;
                    string title = Ui.Find<Label>(wizard, "_titleLabel").Text;
                    if (DateTime.Now > end && title != "Finished" && answered.Add("timed out"))
                    {
                        _shown.Add("timed out on " + title);
                        Ui.FindAll<Button>(wizard).Single(b => b.Text == "Cancel").PerformClick();
                    }
                    if (page != null && answered.Add(page.GetHashCode() + title))
                    {
                        if (title == "Finished")
                        {
                            _shown.Add(page is ListBoxPanel ? ((ListBoxPanel)page).MessageText : ((MessagePanel)page).Message);
                        }
                        else if (answerPage != null)
                        {
                            answerPage(page);
                        }
                    }
                    if (Ui.Find<Button>(wizard, "_nextButton").Enabled)
                    {
                        wizard.NextButtonPerformClick();
                    }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>
        /// The answers to the wizard for a project (new where none is at the file) from the object file.
        /// </summary>
        private void FromTheObjectFile(Control page)
        {
            var project = page as ProjectFileSelectionPanel;
            if (project != null)
            {
                project.OptionChosen = File.Exists(_projectFile) ? ProjectFileSelectionPanel.SidProjectDesignOption.Existing : ProjectFileSelectionPanel.SidProjectDesignOption.New;
                project.FileNameSelected = _projectFile;
            }
            if (page is SidSourceSelectionPanel)
            {
                Ui.FindAll<RadioButton>(page).First(b => b.Text.Contains("object file")).Checked = true;
            }
            if (page is FileSelectionPanel)
            {
                ((FileSelectionPanel)page).FileNameSelected = ObjectFile;
            }
        }

        /// <summary>
        /// Answers a dialog with its accept button (OK, Save), keeping its caption.
        /// </summary>
        private bool Accept(Form dialog)
        {
            _shown.Add(dialog.Text);
            ((Button)dialog.AcceptButton).PerformClick();
            return true;
        }

        private static void Click(SidBuilderForm form, string menuItem)
        {
            Field<ToolStripMenuItem>(form, menuItem).PerformClick();
        }

        private static SidProjectDocument Project(SidBuilderForm form)
        {
            return Field<SidProjectDocument>(form, "_sidProjectDocument");
        }

        /// <summary>
        /// The builder's window as it opens: its wizard makes a new project from the object file.
        /// </summary>
        private SidBuilderForm OpenBuilder()
        {
            _form = new SidBuilderForm(ToolKitApplication.Singleton);
            AsUser(() => _form.Show(), FromTheObjectFile);
            CollectionAssert.AreEqual(new[] { "Parameter information successfully read from the object file." }, _shown);
            _shown.Clear();
            Assert.IsTrue(_form.Visible);
            Assert.IsTrue(Project(_form).IsNewSpec);
            return _form;
        }

        /// <summary>
        /// The builder's panels fill the project with parameters, an enumeration, a group, a
        /// function and an event status.
        /// </summary>
        private SidProjectDocument BuildProject(SidBuilderForm form)
        {
            SidProjectDocument project = Project(form);
            ISidDocument all = project.AllItemsSidDocument;

            var itemsPanel = Field<ItemsPanel>(form, "_itemsPanel");
            Drop(itemsPanel, "_delimitedNameTreeView", Parameter(all, "Speed"), Parameter(all, "Mode"), Parameter(all, "Limit.High"), Parameter(all, "Label"), Parameter(all, "Enabled"), Parameter(all, "Version"));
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

            var groupsPanel = Field<GroupsPanel>(form, "_groupsPanel");
            Invoke(groupsPanel, "_addButton_Click", groupsPanel, EventArgs.Empty);
            Drop(groupsPanel, "_groupsTreeView", Parameter(all, "Speed"), Parameter(all, "Running"));

            var functionsPanel = Field<FunctionsPanel>(form, "_functionsPanel");
            Drop(functionsPanel, "_functionsListBox", Parameter(all, "ToolCmd"));

            var eventStatusPanel = Field<EventStatusPanel>(form, "_eventStatusPanel");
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
        public void TheBuildersWizardMakesAProjectFromAnObjectFileThatSavesOpensAgainAndWritesTheSid()
        {
            SidBuilderForm form = OpenBuilder();
            BuildProject(form);
            StringAssert.EndsWith("*", form.Text.Split('-')[1].Trim());
            // A new project is saved under the name chosen in the wizard, through Save As, after
            // the warnings found (items with no initial value) are accepted.
            AsUser(() => Click(form, "_saveToolStripMenuItem"), answerDialog: Accept);
            CollectionAssert.AreEqual(new[] { "SID Specification Errors", "Save As" }, _shown);
            _shown.Clear();
            Assert.IsTrue(File.Exists(_projectFile));
            Assert.AreEqual("SID Builder - Pump - Version 1", form.Text);

            AsUser(() => Click(form, "_newOpenToolStripMenuItem"), FromTheObjectFile);
            CollectionAssert.AreEqual(new[] { "Parameter information successfully read from the object file." }, _shown);
            _shown.Clear();
            SidProjectDocument reopened = Project(form);
            Assert.IsFalse(reopened.IsNewSpec);
            Assert.IsFalse(reopened.HasChanged);
            Assert.AreEqual(1, reopened.SidSpecVersion);
            CollectionAssert.AreEquivalent(new[] { "Speed", "Mode", "Limit.High", "Label", "Enabled", "Running", "Version" },
                reopened.SidSpecDocument.ParameterDescriptors.Keys.Select(k => k.EscapedName));
            Assert.IsInstanceOf<SpecEnumeratedInteger>(reopened.SidSpecDocument.ParameterDescriptors[new ParameterName("Mode")].DataTypeDescriptor);

            AsUser(() => Click(form, "_createSIDToolStripMenuItem"));
            CollectionAssert.AreEqual(new[] { "Sid File Created" }, _shown);
            string sidFile = Path.Combine(_directory, "Pump.sid");
            using (var sid = new SidDocument(sidFile))
            {
                Assert.AreEqual("Pump", sid.Identifier.ToString());
                Assert.AreEqual("Pump Version-1", sid.Specification);
                var speed = Parameter(sid, "Speed");
                Assert.AreEqual(AccessType.ReadWrite, speed.Access);
                Assert.AreEqual(32, ((IntegerDescriptor)speed.DataTypeDescriptor).Size);
                // Format 2: write bit, type, then the 24-bit address from the object file; the
                // constant Version is read only, with no write bit.
                Assert.AreEqual(0x874000bcu, speed.CommunicationProperties.ServlinkHandle.Value);
                var version = Parameter(sid, "Version");
                Assert.AreEqual(AccessType.ReadOnly, version.Access);
                Assert.AreEqual(0x064000b8u, version.CommunicationProperties.ServlinkHandle.Value);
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
                StringAssert.Contains("IsConst=\"false\"", new StreamReader(new GZipStream(new Obtanix.Utility.FormattedStream(File.OpenRead(sidFile)), CompressionMode.Decompress)).ReadToEnd());

                // A session with a device of the application's memory writes Speed (most significant
                // byte first, as the SID names no byte order); Version is refused.
                var device = new ServlinkDevice(new byte[0x400200]);
                device.SetIdentifier("Pump");
                var server = new ServlinkTcpServer(device);
                server.Start(0);
                var sync = new Synchronizer();
                try
                {
                    using (TcpNetwork network = Pump.TcpNetwork(sync, server.Port))
                    {
                        IParameterDocument document = Pump.Connect(network, sync, s => s.SidDocument = sid).ParameterDocument;
                        Assert.IsTrue(Pump.Write(document.Parameter(new ParameterName("Speed")), "1200", sync));
                        CollectionAssert.AreEqual(new byte[] { 0, 0, 0x04, 0xb0 }, new ArraySegment<byte>(device.Memory, 0x4000bc, 4));
                        Assert.IsFalse(document.Parameter(new ParameterName("Version")).IsWriteable);
                    }
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        /// <summary>
        /// The window saves no project with errors: they are listed, and no SID is created from
        /// the project unsaved. A project with errors saved without the window gets no SID either,
        /// in the window or without it (as Tasks.BuildSid), which gives the errors.
        /// </summary>
        [Test]
        public void AnInvalidProjectIsRefusedWithItsErrors()
        {
            SidBuilderForm form = OpenBuilder();
            SidProjectDocument project = BuildProject(form);
            project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")].InitialValue = new TextValue("fast");

            string[] errors = null;
            AsUser(() => Click(form, "_saveToolStripMenuItem"), answerDialog: dialog =>
            {
                errors = Ui.Find<ListView>(dialog).Items.Cast<ListViewItem>().Where(i => i.Text == "Error").Select(i => i.SubItems[1].Text).ToArray();
                return Accept(dialog);
            });
            CollectionAssert.AreEqual(new[] { "Parameter Speed's initial value is not valid." }, errors);
            CollectionAssert.AreEqual(new[] { "SID Specification Errors" }, _shown);
            Assert.IsFalse(File.Exists(_projectFile));
            AsUser(() => Click(form, "_createSIDToolStripMenuItem"));
            CollectionAssert.AreEqual(new[] { "SID Specification Errors", "Information" }, _shown);

            project.Save();
            AsUser(() => Click(form, "_createSIDToolStripMenuItem"));
            CollectionAssert.AreEqual(new[] { "SID Specification Errors", "Information", "SID Project" }, _shown);
            var e = Assert.Throws<InvalidOperationException>(() => project.WriteToSidFile());
            StringAssert.Contains("Parameter Speed's initial value is not valid.", e.Message);
            Assert.IsFalse(File.Exists(Path.Combine(_directory, "Pump.sid")));
        }

        /// <summary>
        /// What Tasks.BuildSid relies on: opening a project with an object file that no longer
        /// matches it reports the differences and marks the project changed, and once saved the
        /// SID is built. A parameter that was a float and is an integer now gets the integer's limits.
        /// </summary>
        [Test]
        public void ChangesTheObjectFileMakesAreReportedAndSaved()
        {
            SidProjectDocument project = BuildProject(OpenBuilder());
            var gone = new ParameterDescriptor("Gone", null, 0x10u, AccessType.ReadWrite, new IntegerDescriptor(16, false), null, null, null);
            project.SidSpecDocument.ParameterDescriptors.Add(gone.Name, new SpecItemDescriptor(gone, project.SidSpecDocument));
            SpecItemDescriptor speed = project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")];
            speed.DataType = new SpecItemDescriptor.DataTypeProperty(new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single));
            speed.Minimum = speed.DataTypeDescriptor.DefaultMinimumRangeLimit();
            speed.Maximum = speed.DataTypeDescriptor.DefaultMaximumRangeLimit();
            project.Save();

            var warnings = new List<string>();
            SidProjectDocument reopened = SidProjectDocument.Create(_projectFile, ObjectFile, warnings);
            Assert.IsTrue(reopened.HasChanged);
            Assert.AreEqual(2, warnings.Count);
            StringAssert.Contains("Gone", warnings[0] + warnings[1]);
            Assert.IsFalse(reopened.SidSpecDocument.ParameterDescriptors.ContainsKey(gone.Name));
            speed = reopened.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")];
            Assert.AreEqual(32, ((IntegerDescriptor)speed.DataTypeDescriptor).Size);
            Assert.AreEqual(int.MinValue, speed.Minimum.ConstantValue.AsDouble());

            reopened.Save();
            using (var sid = new SidDocument(reopened.WriteToSidFile()))
            {
                Assert.IsNull(sid.ParameterDescriptors[gone.Name]);
                Assert.AreEqual(32, ((IntegerDescriptor)Parameter(sid, "Speed").DataTypeDescriptor).Size);
            }
        }

        /// <summary>
        /// A parameter taken out of the items is taken out of the group that holds it, and the
        /// computed item made from it goes from the project too.
        /// </summary>
        [Test]
        public void AnItemRemovedLeavesNoGroupOrComputedItemNamingIt()
        {
            SidProjectDocument project = BuildProject(OpenBuilder());
            Drop(Field<ComputedItemsPanel>(_form, "_computedItemsPanel"), "_delimitedNameTreeView", Parameter(project.AllItemsSidDocument, "Speed"));
            Assert.AreEqual(1, project.SidSpecDocument.ComputedParamDescriptors.Count);

            var itemsPanel = Field<ItemsPanel>(_form, "_itemsPanel");
            Invoke(itemsPanel, "Remove", Field<TreeView>(itemsPanel, "_delimitedNameTreeView").Nodes.Cast<TreeNode>().Single(n => n.Text == "Speed"));
            Assert.IsFalse(project.SidSpecDocument.ParameterDescriptors.ContainsKey(new ParameterName("Speed")));
            CollectionAssert.AreEqual(new[] { "Running" }, project.SidSpecDocument.GroupDescriptors.Values.Single().ParameterNames.Select(n => n.EscapedName));
            Assert.AreEqual(0, project.SidSpecDocument.ComputedParamDescriptors.Count);
        }

        /// <summary>
        /// The event status the project has, dropped again, is kept once with what was set on it.
        /// </summary>
        [Test]
        public void AnEventStatusDroppedAgainIsKeptOnce()
        {
            SidProjectDocument project = BuildProject(OpenBuilder());
            var alarms = new ParameterName("Alarms");
            Drop(Field<EventStatusPanel>(_form, "_eventStatusPanel"), "_eventStatusList", project.AllItemsSidDocument.EventStatusDescriptors[alarms]);
            Assert.AreEqual(1, project.SidSpecDocument.EventStatusDescriptors.Count);
            Assert.AreEqual(7, ((SpecEventStatus)project.SidSpecDocument.EventStatusDescriptors[alarms]).Events.Single().Identifier);
        }

        /// <summary>
        /// The device path: the wizard connects on the TCP/IP network to the Servlink device
        /// stand-in (the device the program's network properties name) and reads its symbol
        /// table; the SID built from the project reads the device. A device that holds its SID is
        /// not read.
        /// </summary>
        [Test]
        public void TheBuildersWizardMakesAProjectFromTheSymbolTableOfADevice()
        {
            ServlinkDevice device = Pump.Device();
            var server = new ServlinkTcpServer(device);
            server.Start(0);
            var properties = new NetworkProperties(new ITcpApplicationProtocolFactory[] { new Obtanix.Servlink.Tcp.ApplicationProtocolFactory(null) });
            properties.LastConnectedDeviceIdentifiers = new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", server.Port) };
            var store = new PropertiesStore();
            store.SaveNetworkProperties(TcpNetwork.Name, properties);
            Services.Replace(ToolKitApplication.Singleton, typeof(INetworkPropertiesStore), store);
            Action<Control> fromTheDevice = page =>
            {
                var project = page as ProjectFileSelectionPanel;
                if (project != null)
                {
                    project.OptionChosen = ProjectFileSelectionPanel.SidProjectDesignOption.New;
                    project.FileNameSelected = _projectFile;
                }
                if (page is SidSourceSelectionPanel)
                {
                    Ui.FindAll<RadioButton>(page).First(b => b.Text.Contains("device")).Checked = true;
                }
            };
            try
            {
                _form = new SidBuilderForm(ToolKitApplication.Singleton);
                AsUser(() => _form.Show(), fromTheDevice);
                CollectionAssert.AreEqual(new[] { "Parameter information successfully acquired from the device. But with the following warnings." }, _shown);
                _shown.Clear();
                ISidDocument all = Project(_form).AllItemsSidDocument;
                Drop(Field<ItemsPanel>(_form, "_itemsPanel"), "_delimitedNameTreeView", Parameter(all, "Pump.Speed"), Parameter(all, "Pump.Label"), Parameter(all, "Pump.Pressure"));
                AsUser(() => Click(_form, "_saveToolStripMenuItem"), answerDialog: Accept);
                AsUser(() => Click(_form, "_createSIDToolStripMenuItem"));
                CollectionAssert.AreEqual(new[] { "SID Specification Errors", "Save As", "Sid File Created" }, _shown);
                _shown.Clear();

                var built = new SidDocument(Directory.GetFiles(_directory, "*.sid").Single());
                Assert.AreEqual("PUMP-1.0", built.Identifier.ToString());
                device.Memory[0x110] = (byte)'Q';
                var sync = new Synchronizer();
                using (TcpNetwork network = Pump.TcpNetwork(sync, server.Port))
                {
                    IParameterDocument document = Pump.Connect(network, sync, s => s.SidDocument = built).ParameterDocument;
                    Assert.AreEqual("1500", Pump.Read(document.Parameter(new ParameterName("Pump.Speed")), sync));
                    Assert.AreEqual("Q", Pump.Read(document.Parameter(new ParameterName("Pump.Label")), sync));
                    // The device takes a write at the writable Speed's handle, not at the read-only Pressure's.
                    Assert.IsTrue(Pump.Write(document.Parameter(new ParameterName("Pump.Speed")), "1200", sync));
                    Assert.AreEqual(1200, Pump.Number(device, 0x100));
                    Assert.IsFalse(document.Parameter(new ParameterName("Pump.Pressure")).IsWriteable);
                    Assert.AreEqual(0u, Parameter(built, "Pump.Pressure").CommunicationProperties.ServlinkHandle.Value & 0x80000000);
                }

                device.Sid = File.ReadAllBytes(Pump.Data("Pump.sid"));
                AsUser(() => Click(_form, "_newOpenToolStripMenuItem"), fromTheDevice);
                StringAssert.StartsWith("It is not necessary to use SID Builder", _shown.Single());
                Assert.IsFalse(_form.Visible);
            }
            finally
            {
                ToolKitApplication.Singleton.RemoveService(typeof(INetworkPropertiesStore));
                server.Stop();
            }
        }

        /// <summary>
        /// A format 1 handle: access, type (an unsigned integer's code is its signed one plus
        /// 128), then the 16-bit address.
        /// </summary>
        [Test]
        public void AFormat1HandleCarriesTheAccessTheTypeAndTheAddress()
        {
            var builder = new ServlinkHandleBuilder(ServlinkHandleBuilder.HandleFormat.Format1);
            Assert.AreEqual(0x02020010u, builder.CreateHandle(new IntegerDescriptor(8, true), 0x10, AccessType.ReadWrite));
            Assert.AreEqual(0x02820010u, builder.CreateHandle(new IntegerDescriptor(8, false), 0x10, AccessType.ReadWrite));
            Assert.AreEqual(0x02830010u, builder.CreateHandle(new IntegerDescriptor(16, false), 0x10, AccessType.ReadWrite));
        }

        /// <summary>
        /// A project's multi-parameter array keeps an element whatever the order of its
        /// attributes, and leaves out one with no name.
        /// </summary>
        [Test]
        public void AMultiParameterArrayElementIsReadWhateverTheOrderOfItsAttributes()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<MultiParamArray><MultiParamArrayElement Handle=\"16\" Name=\"Speed\"><Integer Size=\"16\" IsSigned=\"false\" />" +
                "</MultiParamArrayElement><MultiParamArrayElement /></MultiParamArray>");
            var array = (MultiParameterArrayDescriptor)new Obtanix.ToolKit.SidBuilder.Specification.DataTypeParser("1", null).ParseDataType(xml.DocumentElement);
            Assert.AreEqual("Speed", array.ElementDescriptors.Single().Name.EscapedName);
            Assert.AreEqual(16u, array.ElementDescriptors.Single().CommunicationProperties.ServlinkHandle.Value);
        }

        /// <summary>
        /// Cancel in the array dialog leaves the elements of the array as they were.
        /// </summary>
        [Test]
        public void AGroupIdEditedInTheArrayDialogIsDroppedOnCancel()
        {
            var element = new MultiParamArrayElementDescriptor(new ParameterName("Speed"), null, 3, new IntegerDescriptor(16, false));
            var elements = new List<MultiParamArrayElementDescriptor> { element };
            using (var form = new ArrayCreationForm(" ", elements, new ObjectSidDocument(ObjectFile), null))
            {
                form.Show();
                Field<ListBox>(form, "_arrayParamsListBox").SelectedIndex = 0;
                ((MultiParamArrayElementDescriptor)Field<PropertyGrid>(form, "_itemPropertyGrid").SelectedObject).NonVolatileGroupId = 7;
                Field<Button>(form, "_cancelButton").PerformClick();
            }
            Assert.AreEqual(3u, elements.Single().NonVolatileGroupId);
        }

        [Test]
        public void ObjectFileGivesEachVariableItsTypeAndAddress()
        {
            var all = new ObjectSidDocument(ObjectFile);
            Assert.AreEqual("Pump", all.Identifier.ToString());
            var speed = Parameter(all, "Speed");
            Assert.AreEqual(0x4000bcu, speed.Address);
            Assert.IsTrue(((IntegerDescriptor)speed.DataTypeDescriptor).IsSigned);
            Assert.AreEqual(8, ((IntegerDescriptor)Parameter(all, "Enabled").DataTypeDescriptor).Size);
            Assert.IsInstanceOf<BooleanDescriptor>(Parameter(all, "Running").DataTypeDescriptor);
            Assert.AreEqual(FloatDescriptor.PrecisionEnum.Double, ((FloatDescriptor)Parameter(all, "Flow").DataTypeDescriptor).Precision);
            Assert.AreEqual(0x40010cu, Parameter(all, "Limit.High").Address);
            Assert.AreEqual("PumpMode", ((Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)Parameter(all, "Mode").DataTypeDescriptor).Enumeration.Name.EscapedName);

            var alarms = (Obtanix.Sid.Descriptors.EventStatusDescriptor)all.EventStatusDescriptors[new ParameterName("Alarms")];
            CollectionAssert.AreEqual(new[] { "Identifier", "Severity", "Latched" }, alarms.Attributes.Select(a => a.Name));
            Assert.AreEqual(0x400120u, all.EventStatusAddress(alarms));

            Assert.Throws<InvalidDataException>(() => new ObjectSidDocument(Path.Combine(Path.GetDirectoryName(ObjectFile), "Pump.c")));
        }
    }
}
