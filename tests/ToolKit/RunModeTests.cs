using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// A tool's first page in run mode against the XCP device stand-in (Data/Run.sid): a group of
    /// rows, an array, two lookup tables, a gauge and the buttons, each on its parameter. The tool
    /// is saved and opened again before it runs.
    /// </summary>
    public class RunModeTests
    {
        private WindowSync _sync;
        private XcpDevice _device;
        private XcpTcpServer _server;
        private TcpNetwork _network;
        private SidDocument _sid;
        private string _directory;
        private ToolDocument _tool;
        private MainWindowStandIn _window;
        /// <summary>
        /// A page of the reopened tool; its descriptors are the objects Control&lt;T&gt; looks up,
        /// because MainWindowStandIn.Find compares each control's Tag with the descriptor by
        /// reference.
        /// </summary>
        private Page _page;

        [SetUp]
        public void StartDevice()
        {
            // One queue for each test, passed both to the network and to the waits, so callbacks
            // run only while the test pumps.
            _sync = new WindowSync();
            _device = new XcpDevice(new byte[4096], 0, "RUN-1.0", "RUN", false, 8, false);
            // The bytes seeded here are the start values the tests wait for the controls to show
            // and later read back through Number.
            Poke(256, 0x05, 0xDC, 1, 1, 2);
            Poke(264, 0x4D, 0x61, 0x69, 0x6E, 0);
            Poke(280, 0x00, 0x78);
            Poke(512, 0, 1, 0xFF, 0xFE, 0, 3, 0, 4);
            Poke(600, 0, 10, 0, 20, 0, 30);
            Poke(610, 0, 100, 0, 200, 1, 44);
            Poke(620, 0, 1, 0, 2);
            Poke(630, 0, 5, 0, 6);
            Poke(640, 0, 11, 0, 12, 0, 21, 0, 22);
            _server = new XcpTcpServer(_device);
            // Started with port 0; RunTool reads the port actually used back from _server.Port.
            _server.Start(0);
            _sid = OpenSid("Run.sid");
            // A fresh directory for each test holds the saved tool; StopDevice deletes it
            // recursively.
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            // The repository is a shared singleton, so it is cleared to keep images from an
            // earlier test out of this one.
            ImageRepository.Singleton.Clear();
        }

        [TearDown]
        public void StopDevice()
        {
            // These three stay null until RunTool sets them, and RunTool can throw partway, so
            // they are disposed with ?. while the server and SID, which SetUp always creates, are
            // not.
            _window?.Dispose();
            _network?.Dispose();
            _tool?.Dispose();
            _server.Stop();
            _sid.Dispose();
            Directory.Delete(_directory, true);
        }

        private void Poke(int address, params byte[] bytes) => Array.Copy(bytes, 0, _device.Memory, address, bytes.Length);

        /// <summary>
        /// Reads a big-endian signed 16-bit value: for bytes 0xFF, 0xFE the result is 0xFFFE cast
        /// to short, which is -2.
        /// </summary>
        private int Number(int address) => (short)((_device.Memory[address] << 8) | _device.Memory[address + 1]);

        /// <summary>
        /// Names the parameter for the tool's first device application, the one Connect binds the
        /// session's device to.
        /// </summary>
        private ToolParameterName Name(string name) => new ToolParameterName(_tool.CurrentOnlineView.DeviceApplications[0].Name, new ParameterName(name));

        private ParameterDescriptor Descriptor(string name) => (ParameterDescriptor)_sid.ParameterDescriptors[new ParameterName(name)];

        /// <summary>
        /// The tool with its components on the first page (and a second page the navigation button
        /// goes to), saved and opened again, shown in run mode with the device connected.
        /// </summary>
        private void RunTool()
        {
            _tool = new ToolDocument(_sid);
            OnlineView view = _tool.CurrentOnlineView;
            Page first = view.Pages.GetNextPage(_tool.ToolHomePage);
            // The second page must follow the first, because the navigation test reaches it with
            // GetNextPage(_page).
            Page second = view.Pages.InsertNewPageAt(2);

            var group = new ParameterGroupDescriptor { Title = new LocalizedString("Pump"), Location = new Point(0, 0) };
            group.AddChild(new TextRowDescriptor(Name("Pump.Speed"), Descriptor("Pump.Speed")));
            group.AddChild(new CheckBoxRowDescriptor(Name("Pump.Enabled"), Descriptor("Pump.Enabled")) { Location = new Point(0, 30) });
            group.AddChild(new LedRowDescriptor(Name("Pump.Running"), Descriptor("Pump.Running")) { Location = new Point(0, 60) });
            group.AddChild(new EnumerationRowDescriptor(Name("Pump.Mode"), Descriptor("Pump.Mode")) { Location = new Point(0, 90) });
            group.AddChild(new StringRowDescriptor(Name("Pump.Label"), Descriptor("Pump.Label")) { Location = new Point(0, 120) });
            first.AddChild(group);
            first.AddChild(new Array1DDescriptor(Name("Pump.Curve"), (ParameterDescriptor)_sid.ArrayDescriptors[new ParameterName("Pump.Curve")]) { Location = new Point(500, 0) });
            first.AddChild(new LookupTable2DDescriptor(Name("Pump.Flow"), (LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Pump.Flow")]) { Location = new Point(500, 80) });
            first.AddChild(new LookupTable3DDescriptor(Name("Pump.Map"), (LookupTableDescriptor)_sid.LookupTableDescriptors[new ParameterName("Pump.Map")]) { Location = new Point(700, 80) });
            first.AddChild(new RoundGaugePanelDescriptor(Name("Pump.Pressure"), Descriptor("Pump.Pressure"), view.DeviceApplications) { Location = new Point(0, 300) });
            var function = new ParameterName("Start");
            first.AddChild(new FunctionButtonDescriptor(Name("Start"), (FunctionDescriptor)_sid.FunctionDescriptors[function]) { Location = new Point(300, 300) });
            // Bound to the same parameter as the check box row, so both show it checked.
            first.AddChild(new ToggleButtonDescriptor(Name("Pump.Enabled")) { Location = new Point(300, 340) });
            first.AddChild(new MomentaryButtonDescriptor(Name("Jog")) { Location = new Point(420, 340) });
            first.AddChild(new NavigationButtonDescriptor { PageGuid = second.Guid, ButtonText = new LocalizedString("Next"), Location = new Point(300, 380) });
            first.AddChild(new RunButtonDescriptor { Location = new Point(300, 420) });
            // The offline editor button shows this settings page; its single speed row is the one
            // the editor test waits on.
            Page settings = _tool.SettingsViews[0].Pages.First();
            settings.AddChild(new TextRowDescriptor(Name("Pump.Speed"), Descriptor("Pump.Speed")));
            first.AddChild(new OfflineEditorButtonDescriptor(view.DeviceApplications[0].Name) { PageGuids = new[] { settings.Guid }, Location = new Point(400, 420) });
            first.AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Pump"), Location = new Point(300, 460) });
            first.AddChild(new StaticImageDescriptor { Image = Dot(Color.Blue), Location = new Point(400, 460) });
            // Off maps to blue and Auto to red; any other value gets the green ElseImage.
            first.AddChild(new ToolKitImagePanelDescriptor(Name("Pump.Mode"))
            {
                Images = new[] { new ValueImagePairing("Off", Dot(Color.Blue)), new ValueImagePairing("Auto", Dot(Color.Red)) }.ToList(),
                ElseImage = Dot(Color.Green),
                Location = new Point(300, 500)
            });

            string file = Path.Combine(_directory, "Run.wtool");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                _tool.SaveTo(file, stream);
            }
            _tool.Dispose();
            // From here on _tool is the reopened document, so StopDevice disposes that one and not
            // the document that was saved.
            _tool = ToolDocument.Open(file, "Run");

            _window = new MainWindowStandIn(_tool);
            // Taken from the reopened tool and not the local first page, since Control<T> matches
            // descriptors by reference.
            _page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            _window.GoToPage(_page);
            _network = TcpNetwork(new global::Obtanix.Xcp.Tcp.ApplicationProtocolFactory(_sync), _server.Port, _sync);
            // Set before Connect; anything subscribing to NetworkChanged gets the current network
            // at once.
            _window.Network = _network;
            Connect(_network, _sid, _tool, _sync);
        }

        /// <summary>
        /// Only pixel (0,0) is coloured, and the tests compare only that pixel.
        /// </summary>
        private static Bitmap Dot(Color color)
        {
            var image = new Bitmap(2, 2);
            image.SetPixel(0, 0, color);
            return image;
        }

        /// <summary>
        /// Looks up the page's top-level descriptors, then one level into parameter groups, and
        /// returns the first control of type T; returns null when none matches.
        /// </summary>
        private T Control<T>() where T : Control
        {
            foreach (Node node in _page.Children.Concat(_page.Children.OfType<ParameterGroupDescriptor>().SelectMany(group => group.Children)))
            {
                T control = _window.Control<T>(node);
                if (control != null)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of the first TextRow's spin edit box, read through its private field.
        /// </summary>
        private string SpeedText => Field<SpinEditTextBox>(Control<TextRow>(), "_spinEditTextBox").Text;

        [Test]
        public void APageShowsTheDeviceValuesInEachKindOfControl()
        {
            RunTool();
            ArrayGrid curve = Field<ArrayGrid>(Control<Array1D>(), "_arrayGrid");
            LookupTable2D flow = Control<LookupTable2D>();
            LookupTable3D map = Control<LookupTable3D>();
            Button start = Field<Button>(Control<FunctionButton>(), "_button");
            OrientableLabel pressure = Field<OrientableLabel>(Control<RoundGaugePanel>(), "_valueLabel");
            // All values are read asynchronously, so the test waits for one marker from each kind
            // of control before it asserts the rest synchronously.
            _sync.WaitFor(() => SpeedText == "1500" && curve.GetCellText(0, 3) == "4" && flow.OutputGrid.GetCellText(2, 0) == "300"
                                && map.OutputGrid.GetCellText(1, 1) == "22" && start.Enabled && pressure.Text != string.Empty, "the values");

            Assert.IsTrue(Field<CheckBox>(Control<CheckBoxRow>(), "_checkBox").Checked);
            Assert.IsTrue(Field<LED>(Control<LedRow>(), "_led").IsTrue);
            // The message names the expected choice; the check compares only the index.
            Assert.AreEqual(2, Control<EnumerationRow>().SelectedIndex, "Auto");
            Assert.AreEqual("Main", Field<TextBox>(Control<StringRow>(), "_textBox").Text);
            Assert.AreEqual(new[] { "1", "-2", "3", "4" }, Enumerable.Range(0, 4).Select(i => curve.GetCellText(0, i)));
            Assert.AreEqual(new[] { "10", "20", "30" }, Enumerable.Range(0, 3).Select(i => flow.IndexGrid.GetCellText(i, 0)));
            Assert.AreEqual("6", Field<ArrayGrid>(map, "_horizontalGrid").GetCellText(0, 1));
            Assert.AreEqual("2", Field<ArrayGrid>(map, "_verticalGrid").GetCellText(1, 0));
            Assert.AreEqual("120", pressure.Text);
            Assert.IsTrue(Field<CheckBox>(Control<ToggleButton>(), "_checkBox").Checked);
            Assert.IsNotNull(Control<RunButton>());
            Assert.AreEqual("Pump", Control<ToolLabel>().Text);
            Assert.AreEqual(Color.Blue.ToArgb(), ((Bitmap)Control<StaticImage>().Image).GetPixel(0, 0).ToArgb(), "the static image");
            // The image panel picks its image only after the mode value is read, so it needs its
            // own wait.
            _sync.WaitFor(() => Control<ToolKitImagePanel>().Image != null, "the image of the mode");
            Assert.AreEqual(Color.Red.ToArgb(), ((Bitmap)Control<ToolKitImagePanel>().Image).GetPixel(0, 0).ToArgb(), "the image for Auto");
        }

        [Test]
        public void ValuesEnteredInARowAnArrayCellAndALookupTableAreWrittenToTheDevice()
        {
            RunTool();
            TextRow speed = Control<TextRow>();
            ArrayGrid curve = Field<ArrayGrid>(Control<Array1D>(), "_arrayGrid");
            LookupTable2D flow = Control<LookupTable2D>();
            LookupTable3D map = Control<LookupTable3D>();
            _sync.WaitFor(() => SpeedText == "1500" && curve.GetCellText(0, 0) == "1" && flow.OutputGrid.GetCellText(0, 0) == "100"
                                && map.OutputGrid.GetCellText(0, 0) == "11", "the values");

            // DoCommitAction is called directly with the new text, so the row's private
            // _valueHasChanged flag is set to true by hand first.
            typeof(TextRow).GetField("_valueHasChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(speed, true);
            Assert.IsTrue((bool)Call(speed, "DoCommitAction", "2000"));
            Assert.IsTrue(Control<EnumerationRow>().Choose(0));
            StringRow label = Control<StringRow>();
            label.EnterText("Spare");
            Assert.IsTrue(label.Commit());
            Assert.IsTrue(curve.CommitCellValue(0, 2, "-7"));
            Assert.IsTrue(flow.OutputGrid.CommitCellValue(1, 0, "250"));
            Assert.IsTrue(map.OutputGrid.CommitCellValue(1, 0, "-21"));

            // The string write is awaited on its last byte: "Spare" starts at 264, so its fifth
            // character is at 268.
            _sync.WaitFor(() => Number(256) == 2000 && _device.Memory[260] == 0 && _device.Memory[268] == (byte)'e' && Number(516) == -7
                                && Number(612) == 250 && Number(644) == -21, "the writes");
            Assert.AreEqual("Spare", System.Text.Encoding.ASCII.GetString(_device.Memory, 264, 5));
            // Waits for the written value to come back into the cell.
            _sync.WaitFor(() => curve.GetCellText(0, 2) == "-7", "the array written shown");

            // '+' over the first two cells: the edit dialog adds the value entered to each.
            curve.SelectCells(new ArrayGrid.CellSelectionRange(new ArrayGrid.CellReference(0, 0), 1, 2));
            // GridKeyDown opens the edit dialog modally and blocks, so this timer runs inside the
            // dialog's message loop. It fills in 5, clicks OK, and stops itself so that it acts
            // once.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    ArrayGridEditDialog dialog = Application.OpenForms.OfType<ArrayGridEditDialog>().FirstOrDefault();
                    if (dialog != null)
                    {
                        timer.Stop();
                        Field<TextBox>(dialog, "_valueTextBox").Text = "5";
                        Field<Button>(dialog, "_okButton").PerformClick();
                    }
                };
                timer.Start();
                Call(curve, "GridKeyDown", null, new KeyEventArgs(Keys.Add));
            }
            // The first two cells held 1 and -2 (cell 2 was changed to -7 above); adding 5 gives 6
            // and 3.
            _sync.WaitFor(() => Number(512) == 6 && Number(514) == 3, "the cells edited together");
        }

        [Test]
        public void AValueOutsideTheParametersRangeIsRefusedAndNotWritten()
        {
            RunTool();
            TextRow speed = Control<TextRow>();
            ArrayGrid curve = Field<ArrayGrid>(Control<Array1D>(), "_arrayGrid");
            _sync.WaitFor(() => SpeedText == "1500" && curve.GetCellText(0, 0) == "1", "the values");

            typeof(TextRow).GetField("_valueHasChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(speed, true);
            bool written = true;
            // The refusal shows a modal message box that would block the call; DismissMessageBoxes
            // closes it and returns its caption.
            Assert.AreEqual("Error", WindowSync.DismissMessageBoxes(() => written = (bool)Call(speed, "DoCommitAction", "3001")));
            Assert.IsFalse(written);
            Assert.AreEqual("Error", WindowSync.DismissMessageBoxes(() => written = curve.CommitCellValue(0, 1, "101")));
            Assert.IsFalse(written);

            // Lets pending window messages run before the row's text is checked.
            Application.DoEvents();
            // The device still holds the seeded values, so neither refused entry was written.
            Assert.AreEqual(1500, Number(256));
            Assert.AreEqual(-2, Number(514));
            Assert.AreEqual("1500", SpeedText, "the row shows the device's value again");
        }

        [Test]
        public void AFunctionButtonWritesItsFunctionAndAMomentaryButtonHoldsItsOwn()
        {
            RunTool();
            Button start = Field<Button>(Control<FunctionButton>(), "_button");
            MomentaryButton jog = Control<MomentaryButton>();
            Button jogButton = Field<Button>(jog, "_button");
            _sync.WaitFor(() => start.Enabled && jogButton.Enabled, "the functions' invoke parameters");

            start.PerformClick();
            _sync.WaitFor(() => _device.Memory[700] == 3, "the function's invoke value");

            // PerformClick raises only Click, so the momentary button's private mouse-down and
            // mouse-up handlers are called directly to hold and then release it.
            Call(jog, "_button_MouseDown", jogButton, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            _sync.WaitFor(() => _device.Memory[701] == 1, "the momentary function held");
            Call(jog, "_button_MouseUp", jogButton, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            _sync.WaitFor(() => _device.Memory[701] == 0, "the momentary function released");
        }

        [Test]
        public void AnOfflineEditorButtonShowsItsSettingsPagesOnTheDevice()
        {
            RunTool();
            OfflineEditorButton editorButton = Control<OfflineEditorButton>();
            _sync.WaitFor(() => editorButton.Enabled, "the device's document");
            string shown = null;
            // PerformClick shows the editor modally and blocks. The timer polls from inside that
            // loop, and it calls RunQueued because the modal loop pumps window messages but not
            // the queued network callbacks.
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    OfflineEditorForm editor = Application.OpenForms.OfType<OfflineEditorForm>().FirstOrDefault();
                    _sync.RunQueued();
                    SpinEditTextBox speed = editor?.Controls.OfType<PageView>().Single().Controls.OfType<TextRow>().Select(row => Field<SpinEditTextBox>(row, "_spinEditTextBox")).Single();
                    // The editor is closed only once the speed row shows the device's value; if it
                    // never does, shown stays null and the assertion fails.
                    if (speed != null && speed.Text == "1500")
                    {
                        shown = speed.Text;
                        editor.Close();
                    }
                };
                timer.Start();
                editorButton.PerformClick();
            }
            Assert.AreEqual("1500", shown);
        }

        [Test]
        public void NavigationAndTheHistoryMoveBetweenPages()
        {
            RunTool();
            Page second = _tool.CurrentOnlineView.Pages.GetNextPage(_page);
            // Built over the page view's own navigation history, so the view model reflects the
            // navigation done through the window.
            var history = new PageHistoryViewModel(_window) { PageHistory = _window.PageView.NavigationHistory, Pages = _tool.CurrentOnlineView.Pages };
            var pages = new PagesViewModel(null, _window);

            Control<NavigationButton>().PerformClick();
            Assert.AreSame(second, _window.PageView.CurrentPage);
            Assert.IsFalse(pages.CanGotoNextPage());
            Assert.IsTrue(history.CanNavigateBackwards);

            history.BackwardNavigationRequested();
            Assert.AreSame(_page, _window.PageView.CurrentPage);
            Assert.IsTrue(history.CanNavigateForwards);
            history.ForwardNavigationRequested();
            Assert.AreSame(second, _window.PageView.CurrentPage);

            pages.GotoPreviousPage();
            Assert.AreSame(_page, _window.PageView.CurrentPage);
            Assert.IsFalse(pages.CanGotoPreviousPage(), "the home page is not one of the view's pages");
            // Counts the history entries recorded through the page view by this point, including
            // the entry from RunTool's first GoToPage.
            Assert.AreEqual(3, history.EntireHistory.Length);
            Assert.IsFalse(history.CanNavigateForwards);
            Assert.IsFalse(pages.CanDeletePage(), "pages are deleted while designing only");

            // A search of the view's pages finds the row named for the speed, and goes to its page.
            _window.GoToPage(second);
            var search = new Obtanix.ToolKit.Search.SearchViewModel(false);
            new Obtanix.ToolKit.Search.SearchPages(_window, search, null);
            // Starts from the second page, so the final assertion shows that
            // NavigateToSearchResult moved to the page holding the match.
            search.Search("speed");
            Assert.AreEqual(1, search.SearchResultCount);
            search.SelectedSearchResult = search.SearchResults[0];
            search.NavigateToSearchResult();
            Assert.AreSame(_page, _window.PageView.CurrentPage);

            _window.GoToPage(_tool.ToolHomePage);
            // The home page shows a single ToolPropertiesPanel, whose name label carries the
            // tool's name.
            ToolPropertiesPanel properties = _window.PageView.Controls.OfType<ToolPropertiesPanel>().Single();
            Assert.AreEqual(_tool.ToolName.ToString(), Field<Label>(properties, "_nameLabel").Text);
            // Going back from the home page returns to the first page, so visits made through
            // GoToPage are recorded in the history too.
            history.BackwardNavigationRequested();
            Assert.AreSame(_page, _window.PageView.CurrentPage);
        }
    }

    /// <summary>
    /// Run mode and Save Values against the Servlink device stand-in, whose values need a log-in
    /// (Data/Secure.sid: Pump.Secret is read at level 1) and which saves its values.
    /// </summary>
    public class SecureRunModeTests
    {
        private WindowSync _sync;
        private ServlinkDevice _device;
        private ServlinkTcpServer _server;
        private TcpNetwork _network;
        private SidDocument _sid;
        private ToolDocument _tool;
        private MainWindowStandIn _window;
        private Device _pump;

        [SetUp]
        public void Connect()
        {
            _sync = new WindowSync();
            _device = Servlink.Pump.Device();
            // Seeds the secret value that the row shows once the user has logged in.
            Servlink.Pump.SetNumber(_device, 0x108, 77);
            _server = new ServlinkTcpServer(_device);
            _server.Start(0);
            _sid = OpenSid("Secure.sid");
            _tool = new ToolDocument(_sid);
            Page page = _tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage);
            page.AddChild(new TextRowDescriptor(new ToolParameterName(_tool.CurrentOnlineView.DeviceApplications[0].Name, new ParameterName("Pump.Secret")),
                (ParameterDescriptor)_sid.ParameterDescriptors[new ParameterName("Pump.Secret")]));
            _window = new MainWindowStandIn(_tool);
            _window.GoToPage(page);
            var factory = new global::Obtanix.Servlink.Tcp.ApplicationProtocolFactory(_sync);
            _network = TcpNetwork(factory, _server.Port, _sync);
            _window.Network = _network;
            // Qualified because this class's own Connect method hides the one imported with using
            // static.
            _pump = RunMode.Connect(_network, _sid, _tool, _sync);
        }

        [TearDown]
        public void Disconnect()
        {
            // SetUp creates all of these, so no null checks are needed here.
            _window.Dispose();
            _network.Dispose();
            _tool.Dispose();
            _server.Stop();
            _sid.Dispose();
        }

        [Test]
        public void AValueTheSecurityLevelMayNotReadShowsNotAuthorizedUntilTheUserLogsIn()
        {
            // The row is found by the page's only descriptor, looked up again from the tool.
            TextRow secret = _window.Control<TextRow>(_tool.CurrentOnlineView.Pages.GetNextPage(_tool.ToolHomePage).Children[0]);
            SpinEditTextBox value = Field<SpinEditTextBox>(secret, "_spinEditTextBox");
            _sync.WaitFor(() => value.Text == "Not Authorized", "the restriction");

            // Logs in at level 1; the failure callback turns a refused log-in into a failed test.
            _pump.Security.LogIn("oper", 1, s => { }, (s, e) => Assert.Fail(e.Message));

            // The row reads the value again after the log-in and shows the 77 seeded in SetUp.
            _sync.WaitFor(() => value.Text == "77", "the value after the log-in");
        }

        [Test]
        public void SaveValuesHasTheDeviceSaveItsValues()
        {
            // Gets the same sync queue as the network, so its callbacks run while the test waits.
            var saveValues = new SaveValuesViewModel(_network, null, null, null, _sync);
            Assert.IsTrue(saveValues.CanSaveValues);
            IParameterDocument document = saveValues.SaveableDocuments.Single();
            var selection = new SaveValuesDeviceSelectionViewModel(saveValues.SaveableDocuments);
            Assert.AreSame(document, selection.SelectedDevice.ParameterDocument);
            Assert.AreEqual(_tool.CurrentOnlineView.DeviceApplications[0].Name.ToString(), selection.SelectedDevice.ToolDevice);

            var status = new SaveValuesStatusViewModel(document, _sync);
            // The status view model starts the save when it is constructed, so it reports saving
            // straight away.
            Assert.IsTrue(status.IsSaving);
            _sync.WaitFor(() => !status.IsSaving, "the save");

            Assert.AreEqual(SaveValuesStatusViewModel.SuccessMessage, status.DisplayMessage);
            Assert.AreEqual(1, _device.SaveCount);
            saveValues.Dispose();
        }
    }
}
