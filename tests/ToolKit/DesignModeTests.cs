/*
 * Drives design mode as the main window does, through a DesignWindowStandIn built over a new tool
 * on Run.sid for each test. Components are placed the way a user places them. The user picks a
 * parameter in the Components tab, clicks a component in the list, then clicks on the page. The
 * tests then copy, cut, paste, delete and reorder components. They also insert, share and delete
 * pages in the Tool Explorer, and toggle the home page's properties. Most tests end by leaving
 * design mode, saving to a unique temporary file and opening it again, so the page descriptors can
 * be checked. TearDown disposes the window and deletes the file.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.BufferedEditingPanel;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// Design mode: a tool's pages designed on the design surface with the Design Tools window, as
    /// the main window loads them, then saved and opened again.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class DesignModeTests
    {
        private DesignWindowStandIn _window;
        private string _path;

        [SetUp]
        public void CreateTool()
        {
            // The Guid in "N" format is 32 hex digits with no dashes, so each test writes to its
            // own file.
            _path = Path.Combine(Path.GetTempPath(), "Design" + Guid.NewGuid().ToString("N") + ".wtool");
            _window = new DesignWindowStandIn(new ToolDocument(RunMode.OpenSid("Run.sid")));
        }

        [TearDown]
        public void CloseWindow()
        {
            // Disposing the window unloads the design environment if SaveAndOpen has not already
            // done so.
            _window.Dispose();
            // File.Delete does not throw when the file is missing, so tests that never save also
            // tear down cleanly.
            File.Delete(_path);
        }

        private ToolDocument Tool => _window.ToolDocument;

        private Page FirstPage => Tool.CurrentOnlineView.Pages.First(page => !(page is ToolHomePage));

        /// <summary>
        /// The user picks the parameter in the Components tab, clicks the component in the list
        /// and then clicks on the page.
        /// </summary>
        private Control Place(string parameter, string component, int x, int y)
        {
            _window.ShowTab("Components");
            ComponentsPanel components = _window.DesignTools.ComponentsPanel;
            // Searches the whole flattened tree by full path. Only nodes whose tag is a parameter
            // descriptor qualify.
            components.TreeView.SelectedNode = Nodes(components.TreeView.Nodes).First(node => node.FullPath == parameter && node.Tag is Obtanix.Sid.IParameterDescriptor);
            // Lets the selection update the list of available components before it is searched.
            Application.DoEvents();
            ListViewItem item = components.AvailableComponents.Cast<ListViewItem>().First(i => i.Text == component);
            item.Selected = true;
            // The click lands two pixels inside the item. OnMouseClick is protected, so it is
            // reached by reflection.
            RunMode.Call(components.AvailableComponentsListView, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, item.Position.X + 2, item.Position.Y + 2, 0));
            // Placement is detected by the control count: if the click added nothing, as on the
            // home page for a row, Place returns null. Otherwise it returns the last control.
            int count = _window.PageView.Controls.Count;
            _window.ClickPage(x, y);
            return _window.PageView.Controls.Count > count ? _window.PageView.Controls[_window.PageView.Controls.Count - 1] : null;
        }

        /// <summary>
        /// Flattens the tree depth first, each node before its children, so nested parameters are
        /// found by full path.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(Nodes(node.Nodes)));

        /// <summary>
        /// Saves as the main window does, leaving design mode first, and opens the file again.
        /// </summary>
        private ToolDocument SaveAndOpen()
        {
            // Unload runs first because it saves the page view into the tool, and SaveTo would
            // otherwise miss what was placed.
            _window.Unload();
            using (Stream stream = File.Create(_path))
            {
                Tool.SaveTo(_path, stream);
            }
            return ToolDocument.Open(_path, "Design");
        }

        [Test]
        public void AComponentPlacedForAParameterIsEditedCopiedAndOrderedOnThePage()
        {
            _window.GoToPage(FirstPage);
            ParameterGroup group = (ParameterGroup)Place("Pump.Speed", "Text", 40, 60);
            Assert.IsNotNull(group, "the row is placed in a parameter group");
            TextRow row = group.Controls.OfType<TextRow>().Single();
            Assert.AreEqual("Pump.Speed", row.ParameterName.EscapedName);

            // The identifier is typed into the property grid of the Properties tab.
            _window.Select(row);
            PropertyGrid grid = _window.DesignTools.ComponentPropertyGrid;
            Assert.AreSame(row, grid.SelectedObject);
            // The grid's selected item may be any property, so this climbs to the root, whose
            // children are the categories holding the properties.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            GridItem identifier = root.GridItems.Cast<GridItem>().SelectMany(category => category.GridItems.Cast<GridItem>()).Single(item => item.Label == "Identifier");
            // Converts the text as the grid does when a value is typed, then sets it on the row.
            identifier.PropertyDescriptor.SetValue(row, identifier.PropertyDescriptor.Converter.ConvertFromString("Pump speed"));

            // The group is copied and pasted: the copy is a component of its own on the page.
            _window.Select(group);
            // The clipboard of the design environment starts empty in each test.
            Assert.IsFalse(_window.DesignEnvironment.CanPaste(), "nothing copied yet");
            Assert.IsTrue(_window.DesignEnvironment.CanCutCopy(_window.PageView));
            _window.DesignEnvironment.Copy();
            _window.Select(_window.PageView);
            Assert.IsTrue(_window.DesignEnvironment.CanPaste());
            _window.DesignEnvironment.Paste();
            Assert.AreEqual(2, FirstPage.Children.Count);
            // The group copied is the only other control, so the pasted one is found by
            // elimination.
            ParameterGroup pasted = (ParameterGroup)_window.PageView.Controls.Cast<Control>().Single(control => control != group);
            // Each control's Tag is its page node, so distinct tags show the paste created a new
            // node rather than a second view of the first.
            Assert.AreNotSame(group.Tag, pasted.Tag);
            Assert.AreEqual("Pump speed", pasted.Controls.OfType<TextRow>().Single().Identifier.DefaultText);

            // The copy goes behind the first, then in front of it.
            _window.Select(pasted);
            Assert.IsTrue(_window.DesignEnvironment.CanSendToBack(_window.PageView));
            _window.DesignEnvironment.SendToBack();
            Assert.AreSame(pasted.Tag, FirstPage.Children[1]);
            _window.DesignEnvironment.BringToFront();
            Assert.AreSame(pasted.Tag, FirstPage.Children[0]);
            Assert.AreEqual(0, _window.PageView.Controls.GetChildIndex(pasted));
            // Moved after the reordering, so the saved position can be checked on the first child,
            // the copy.
            pasted.Location = new System.Drawing.Point(300, 200);

            ToolDocument opened = SaveAndOpen();
            Page page = opened.OnlineViews[0].Pages.First(p => !(p is ToolHomePage));
            Assert.AreEqual(2, page.Children.Count, "the page keeps its components when design mode ends");
            Assert.AreEqual(new System.Drawing.Point(300, 200), ((IControlDescriptor)page.Children[0]).Location);
            // Both groups, the original and the copy, are saved with the typed identifier and the
            // parameter.
            foreach (ParameterGroupDescriptor saved in page.Children)
            {
                RowDescriptor savedRow = (RowDescriptor)saved.Children.Single();
                Assert.AreEqual("Pump speed", savedRow.Identifier.DefaultText);
                Assert.AreEqual("Pump.Speed", savedRow.ParameterName.EscapedName);
            }
        }

        [Test]
        public void ACopiedTrendChartKeepsItsPlottingStyle()
        {
            _window.GoToPage(FirstPage);
            TrendChart chart = (TrendChart)Place("Pump.Speed", "Trend Chart", 20, 20);
            // Set on the live chart before copying, so the pasted descriptor shows whether the
            // style went through the copy.
            chart.PlottingStyle = PlottingStyle.Oscilloscope;

            _window.Select(chart);
            _window.DesignEnvironment.Copy();
            _window.Select(_window.PageView);
            _window.DesignEnvironment.Paste();
            TrendChartDescriptor pasted = FirstPage.Children.OfType<TrendChartDescriptor>().Single(descriptor => descriptor != chart.Tag);
            Assert.AreEqual(PlottingStyle.Oscilloscope, pasted.PlottingStyle);
        }

        [Test]
        public void PagesAreInsertedSharedIntoAndDeletedInTheToolExplorer()
        {
            Page first = FirstPage;
            _window.GoToPage(first);
            Place("Pump.Speed", "Text", 40, 60);
            _window.ShowTab("Tool Explorer");
            // The explorer is looked for inside the Tool Explorer panel, because the Settings
            // Editors tab holds another explorer of the same type.
            ToolPageExplorer explorer = Ui.Find<ToolPageExplorer>(Ui.Find<ToolExplorerPanel>(_window.DesignTools));
            ListView pages = Ui.Find<ListView>(explorer, "_pagesListView");

            // A page is inserted after the one selected, and shown on the surface.
            pages.Items.Cast<ListViewItem>().Single(item => item.Tag == first).Selected = true;
            Click(explorer, "_insertButton");
            Page inserted = Tool.CurrentOnlineView.Pages.GetNextPage(first);
            Assert.IsNotNull(inserted);
            Assert.AreSame(inserted, _window.PageView.CurrentPage);
            // Three items: the home page, the first page and the one inserted. The save at the end
            // shows no other page was there.
            Assert.AreEqual(3, pages.Items.Count);

            // The component of the first page is shared into the new page through its smart tag.
            _window.GoToPage(first);
            ParameterGroup group = _window.PageView.Controls.OfType<ParameterGroup>().Single();
            // The group's smart tag is the first action list of its designer, and its Sharing item
            // opens the selection dialog.
            DesignerActionList smartTag = ((ComponentDesigner)_window.Host.GetDesigner(group)).ActionLists[0];
            DesignerActionMethodItem share = smartTag.GetSortedActionItems().OfType<DesignerActionMethodItem>().Single(item => item.DisplayName == "Sharing...");
            // Registered before the call that opens the dialog. The handler ticks the new page and
            // presses OK.
            Ui.WhenShown<SharingSelectionDialog>(dialog =>
            {
                TreeView tree = Ui.FindAll<TreeView>(dialog).Single();
                Nodes(tree.Nodes).Single(node => node.Text == inserted.DisplayName).Checked = true;
                Ui.Find<Button>(dialog, "_okButton").PerformClick();
            });
            // The smart tag's panel calls the item's method of its list (Mono has no panel, nor Invoke).
            smartTag.GetType().GetMethod(share.MemberName).Invoke(smartTag, null);
            // The same node is now a child of both pages and is marked shared.
            Assert.IsTrue(inserted.Children.Contains((Node)first.Children[0]));
            Assert.IsTrue(first.Children[0].IsShared);

            // The first page is deleted after the user agrees; the last page of the view is not.
            pages.Items.Cast<ListViewItem>().Single(item => item.Tag == first).Selected = true;
            // Armed before the click, since the confirmation is modal and the click would not
            // return until it is answered.
            AnswerYes();
            Click(explorer, "_deleteButton");
            Assert.IsFalse(Tool.CurrentOnlineView.Pages.Contains(first));
            // With the shown page deleted, the surface moves to the remaining page.
            Assert.AreSame(inserted, _window.PageView.CurrentPage);
            pages.Items.Cast<ListViewItem>().Single(item => item.Tag == inserted).Selected = true;
            // The inserted page is now the view's last page, so deleting it shows a message
            // instead. The call returns the message's text.
            string message = WindowSync.DismissMessageBoxes(() => Click(explorer, "_deleteButton"));
            Assert.IsNotNull(message, "the user is told a view keeps a page");
            Assert.IsTrue(Tool.CurrentOnlineView.Pages.Contains(inserted));

            ToolDocument opened = SaveAndOpen();
            Page[] saved = opened.OnlineViews[0].Pages.Where(p => !(p is ToolHomePage)).ToArray();
            Assert.AreEqual(1, saved.Length);
            Assert.IsInstanceOf<ParameterGroupDescriptor>(saved[0].Children.Single());
        }

        [Test]
        public void ACutComponentLeavesThePageAndIsPastedBackAndADeletedOneIsGone()
        {
            _window.GoToPage(FirstPage);
            // A drop-down list for a parameter is also placed inside a group, which is what gets
            // cut.
            Control group = Place("Pump.Mode", "Drop-Down List", 40, 60);
            Node node = (Node)group.Tag;
            _window.Select(group);
            _window.DesignEnvironment.Cut();
            // Cut removes both the page node and its control.
            Assert.IsEmpty(FirstPage.Children);
            Assert.IsEmpty(_window.PageView.Controls);
            _window.Select(_window.PageView);
            _window.DesignEnvironment.Paste();
            ParameterGroupDescriptor pasted = (ParameterGroupDescriptor)FirstPage.Children.Single();
            Assert.AreEqual("Pump.Mode", ((RowDescriptor)pasted.Children.Single()).ParameterName.EscapedName);
            // The pasted descriptor is a new node, not the one cut.
            Assert.AreNotSame(node, pasted);

            _window.Select(_window.PageView.Controls[0]);
            Assert.IsTrue(_window.DesignEnvironment.CanDelete(_window.PageView));
            _window.DesignEnvironment.Delete();
            Assert.IsEmpty(FirstPage.Children);
        }

        [Test]
        public void ChartsListsAndPanelsPlacedForAParameterShowItAndAreSavedWithThePage()
        {
            _window.GoToPage(FirstPage);
            Assert.IsInstanceOf<BarChart>(Place("Pump.Speed", "Bar Chart", 20, 20));
            Assert.IsInstanceOf<SwitchablePanelView>(Place("Pump.Mode", "Switchable Panel", 20, 400));
            Assert.IsInstanceOf<TrendChart>(Place("Pump.Speed", "Trend Chart", 450, 20));
            Assert.IsInstanceOf<EventStatus>(Place("Pump.Alarms", "Event Status", 20, 700));
            Assert.IsInstanceOf<LogicManager>(Place("Pump.Interlock", "Logic Manager", 450, 700));
            // A structure parameter gives a panel holding a row for each field, of a type that
            // suits the field.
            Control structure = Place("Pump.RampUp", "Structure", 450, 400);
            Assert.AreEqual("Pump.RampUp.Rate", Ui.FindAll<TextRow>(structure).Single().ParameterName.EscapedName, "a row for each field");
            Assert.AreEqual("Pump.RampUp.Enabled", Ui.FindAll<CheckBoxRow>(structure).Single().ParameterName.EscapedName);

            Page page = SaveAndOpen().OnlineViews[0].Pages.First(p => !(p is ToolHomePage));
            Assert.AreEqual("Pump.Speed", page.Children.OfType<BarChartDescriptor>().Single().Bars.Cast<Bar>().Single().ToolParameterName.ParameterName.EscapedName);
            Assert.AreEqual("Pump.Speed", page.Children.OfType<TrendChartDescriptor>().Single().Plots.Cast<Plot>().Single().ToolParameterName.ParameterName.EscapedName);
            Assert.AreEqual(1, page.Children.OfType<SwitchablePanelViewDescriptor>().Count());
            Assert.AreEqual(1, page.Children.OfType<EventStatusControlDescriptor>().Count());
            Assert.AreEqual(1, page.Children.OfType<LogicManagerControlDescriptor>().Count());
            // The saved panel holds one group, and the group's two children are the two rows of
            // the structure.
            Assert.AreEqual(2, page.Children.OfType<BufferedEditingPanelDescriptor>().Single().Children.OfType<ParameterGroupDescriptor>().Single().Children.Count);
        }

        [Test]
        public void TheHomePageTakesOnlyLabelsImagesAndTheToolProperties()
        {
            ToolHomePage home = Tool.ToolHomePage;
            _window.GoToPage(home);
            int components = home.Children.Count;
            // Place returns null because the click added no control, and the page keeps the same
            // number of children.
            Assert.IsNull(Place("Pump.Speed", "Text", 40, 60), "a row is not put on the home page");
            Assert.AreEqual(components, home.Children.Count);
            Assert.IsNotNull(Place("Pump.Speed", "Label", 40, 60));
            Assert.AreEqual(components + 1, home.Children.Count);

            // The Properties tab shows the tool's properties on its home page: the page designed shows them.
            _window.ShowTab("Properties");
            CheckBox showProperties = Ui.Find<CheckBox>(_window.DesignTools, "_ShowPropertiesOnHomePage");
            // Toggled rather than set, so the check holds whatever the tool's initial value is.
            // The tool property, the surface and the home page's children must all follow the
            // checkbox.
            showProperties.Checked = !showProperties.Checked;
            Assert.AreEqual(showProperties.Checked, Tool.ToolProperties.ShowPropertiesOnHomePage);
            Assert.AreEqual(showProperties.Checked, _window.PageView.Controls.OfType<ToolPropertiesPanel>().Any());
            Assert.AreEqual(showProperties.Checked, home.Children.OfType<ToolPropertiesPanelDescriptor>().Any());
        }

        [Test]
        public void ASettingsEditorPageInsertedInTheSettingsEditorsTabIsDesignedInItsEditor()
        {
            // Inserting a settings editor page opens an editor window. These services of the
            // application singleton are replaced so that window uses this design environment and
            // window.
            Services.Replace(ToolKitApplication.Singleton, typeof(WindowsManagerService), new WindowsManagerService(null));
            var settings = new Obtanix.ToolKit.Settings.SettingsManagerService(_window.DesignEnvironment, _window, _window) { ToolDocument = Tool };
            Services.Replace(ToolKitApplication.Singleton, typeof(Obtanix.ToolKit.Settings.SettingsManagerService), settings);
            _window.GoToPage(FirstPage);
            _window.ShowTab("Settings Editors");
            ToolExplorerPanel toolExplorer = Ui.Find<ToolExplorerPanel>(_window.DesignTools);
            // Two page explorers exist; the one outside the Tool Explorer panel belongs to the
            // Settings Editors tab.
            ToolPageExplorer explorer = Ui.FindAll<ToolPageExplorer>(_window.DesignTools).Single(pageExplorer => !toolExplorer.Contains(pageExplorer));
            ListView pages = Ui.Find<ListView>(explorer, "_pagesListView");
            Obtanix.ToolKit.Settings.SettingsView editor = Tool.SettingsViews.Single();
            pages.Items[0].Selected = true;
            Click(explorer, "_insertButton");
            // The editor had one page, so inserting after the first item gives two.
            Assert.AreEqual(2, editor.Pages.PageCount);

            // The page inserted is shown for design in the editor designed, with the components of its device.
            var designed = Application.OpenForms.OfType<Obtanix.ToolKit.Settings.DesignedEditorForm>().Single();
            // The editor window is disposed even when an assert fails, so it does not stay open
            // into later tests.
            try
            {
                Assert.AreSame(editor, designed.SettingsView);
                // While the editor's page is designed, the Components tab lists the components of
                // the editor's device.
                Assert.AreSame(editor, _window.GetDesignToolsFormController().View, "the components are those of the editor's device");
                // The designed page is the view sited on a design surface, with DesignMode true.
                PageView root = Ui.FindAll<PageView>(designed).SingleOrDefault(view => view.Site != null && view.Site.DesignMode);
                Assert.IsNotNull(root, "the page is shown on a design surface");
            }
            finally
            {
                designed.Dispose();
            }
        }

        /// <summary>
        /// Finds the button by name among the items of every tool strip under the parent. Single
        /// fails if the name is missing or appears twice.
        /// </summary>
        private static void Click(Control parent, string button)
        {
            Ui.FindAll<ToolStrip>(parent).SelectMany(strip => strip.Items.Cast<ToolStripItem>()).Single(item => item.Name == button).PerformClick();
            // Lets the click's follow-up work, such as showing another page, run before the test
            // reads the state.
            Application.DoEvents();
        }

        /// <summary>
        /// The next question the program asks is answered Yes.
        /// </summary>
        private static void AnswerYes()
        {
            // Declared before assignment so the handler can unsubscribe itself.
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // Runs on the next idle of a message loop, including the loop of a modal dialog.
                // It looks for the first modal form that is open.
                Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                if (question != null)
                {
                    // Unsubscribes before answering, so only one question is answered.
                    Application.Idle -= idle;
                    // The ampersand of a mnemonic is removed before matching, so "&Yes" matches.
                    Ui.FindAll<Button>(question).First(button => button.Text.Replace("&", string.Empty) == "Yes").PerformClick();
                }
            };
            Application.Idle += idle;
        }
    }
}
