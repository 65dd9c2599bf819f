using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The settings editor as the settings service opens it: a file opened, a value changed and
    /// saved, exported to HTML, compared with another file, created from the SID and as a
    /// partial file.
    /// </summary>
    public class SettingsEditorTests
    {
        private string _directory;
        private UserMessages _messages;
        private SettingsManagerService _service;

        [SetUp]
        public void SetUp()
        {
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            _messages = new UserMessages();
            _service = Services.Settings(_messages, Services.Data("Pump.sid"), Services.Data("Pump2.sid"));
        }

        [TearDown]
        public void TearDown()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            Directory.Delete(_directory, true);
        }

        internal static void Write(IParameterDocument document, string name, string value)
        {
            bool? written = null;
            document.Parameter(new ParameterName(name)).WriteValue(new TextValue(value, CultureInfo.InvariantCulture), ok => written = ok);
            Ui.WaitFor(() => written.HasValue, "the write");
            Assert.IsTrue(written.Value, "writing " + name);
        }

        internal static string Value(IParameterDocument document, string name) =>
            document.Parameter(new ParameterName(name)).ValueAsString(null, CultureInfo.InvariantCulture);

        /// <summary>
        /// A file of the SID's initial values, saved in the test's folder.
        /// </summary>
        internal static string NewFile(string directory, string name, string sid = "Pump.sid", string speed = null)
        {
            var file = new SettingsFile(new SidDocument(Services.Data(sid))) { FilePath = Path.Combine(directory, name) };
            if (speed != null)
            {
                Write(file, "Pump.Speed", speed);
            }
            string failure = null;
            file.Save(() => { }, f => failure = f, null);
            Assert.IsNull(failure);
            return file.FilePath;
        }

        private static SettingsFile Read(string path)
        {
            var file = new SettingsFile(path);
            file.Read();
            return file;
        }

        private static SettingsFile FileOf(SettingsEditorForm editor) =>
            (SettingsFile)typeof(SettingsEditorForm).GetField("_settingsFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);

        private static void Click(Form form, string menuItem) =>
            form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .Single(i => i.Name == menuItem).PerformClick();

        private static void ShowSettings(SettingsEditorForm editor, string node)
        {
            TreeView tree = Ui.Find<TreeView>(editor);
            tree.SelectedNode = Nodes(tree.Nodes).Single(n => n.Text == node);
        }

        private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in Nodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        [Test]
        public void AFileOpensInTheEditorWhereAChangedValueIsShownSavedAndExportedToHtml()
        {
            string path = NewFile(_directory, "pump.wset");
            _service.EditSettingsFile(null, path);
            SettingsEditorForm editor = Application.OpenForms.OfType<SettingsEditorForm>().Single();
            ShowSettings(editor, "Pump");
            TextRow speedRow = Ui.FindAll<TextRow>(editor).Single(r => r.ParameterName.DisplayName == "Pump.Speed");

            Write(FileOf(editor), "Pump.Speed", "2100");
            Ui.WaitFor(() => Ui.Find<SpinEditTextBox>(speedRow).Text == "2100", "the row to show the value");
            Click(editor, "saveToolStripMenuItem");
            Assert.AreEqual("2100", Value(Read(path), "Pump.Speed"));
            Assert.IsTrue(File.Exists(path + ".backup"));

            string html = Path.Combine(_directory, "pump.html");
            Ui.WhenShown<ExportFormatSelection>(dialog =>
            {
                Ui.Find<TextBox>(dialog, "_fileTextBox").Text = html;
                Ui.Find<RadioButton>(dialog, "_tabularRadioButton").Checked = true;
                Ui.Find<Button>(dialog, "_okButton").PerformClick();
            });
            Click(editor, "exportToolStripMenuItem");
            string exported = File.ReadAllText(html);
            StringAssert.Contains(">Speed<", exported);
            StringAssert.Contains("2100", exported);
        }

        [Test]
        public void TwoFilesAreComparedValueByValue()
        {
            string first = NewFile(_directory, "first.wset");
            string second = NewFile(_directory, "second.wset", speed: "900");
            Ui.WhenShown<SettingsComparisonFileSelectionDialog>(dialog =>
            {
                Ui.Find<Control>(dialog, "orientableLabel1").Text = first;
                Ui.Find<Control>(dialog, "orientableLabel2").Text = second;
                dialog.DialogResult = DialogResult.OK;
            });
            ListViewItem[] differences = null;
            Ui.WhenShown<SettingsResolutionForm>(form =>
            {
                differences = Ui.Find<ListView>(form, "_valueDifferencesListView").Items.Cast<ListViewItem>().ToArray();
                form.Close();
            });
            _service.CompareSettingsFiles(null);
            Assert.AreEqual(new[] { "Pump.Speed" }, differences.Select(d => d.Text).ToArray());
            CollectionAssert.IsSubsetOf(new[] { "1500", "900" }, differences[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
        }

        [Test]
        public void AFileCreatedFromTheSidHoldsItsInitialValuesAndAPartialFileTheSettingsChosen()
        {
            var sid = new SidDocument(Services.Data("Pump.sid"));
            Form created = _service.CreateSettingsEditor(null, new SettingsFile(sid, new GroupDescriptor[0]));
            SettingsFile full = FileOf((SettingsEditorForm)created);
            Assert.AreEqual("1500", Value(full, "Pump.Speed"));
            Assert.AreEqual("P1", Value(full, "Pump.Label"));

            Click(created, "createPartialToolStripMenuItem");
            PartialSettingsFileCreationForm partialForm = Application.OpenForms.OfType<PartialSettingsFileCreationForm>().Single();
            TreeView tree = Ui.Find<TreeView>(partialForm);
            TreeNode speed = Nodes(tree.Nodes).Single(n => n.Text == "Speed");
            speed.Checked = true;
            Ui.Find<Button>(partialForm, "_okButton").PerformClick();

            SettingsEditorForm partialEditor = Application.OpenForms.OfType<SettingsEditorForm>().Single(f => f != created);
            SettingsFile partial = FileOf(partialEditor);
            Assert.IsTrue(partial.IsPartial);
            partial.FilePath = Path.Combine(_directory, "partial.wset");
            Click(partialEditor, "saveToolStripMenuItem");
            SettingsFile saved = Read(partial.FilePath);
            Assert.IsTrue(saved.IsPartial);
            Assert.AreEqual(new[] { "Pump.Speed" }, saved.GetParameterNames().ToArray());
        }
    }
}
