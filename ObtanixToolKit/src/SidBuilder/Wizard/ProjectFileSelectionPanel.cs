/*
 * Lets the user choose between a new and an existing SID project and pick its file in a file
 * dialog. Checking either radio button enables Browse and raises CheckChanged. A file picked in
 * the dialog goes through FileNameSelected, which mirrors it into the read-only text box and
 * raises FileNameChanged. The option chosen decides whether Browse opens a save dialog or an open
 * dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    /// <summary>
    /// Wizard page: a new SID project or an existing one, and its file.
    /// </summary>
    internal class ProjectFileSelectionPanel : UserControl
    {
        /// <summary>
        /// None means that neither button is checked, which is the state after construction because
        /// the constructor checks neither.
        /// </summary>
        public enum SidProjectDesignOption
        {
            None,
            New,
            Existing
        }

        private readonly RadioButton _newRadioButton = new RadioButton();
        private readonly RadioButton _existingRadioButton = new RadioButton();
        private readonly TextBox _fileNameTextBox = new TextBox();
        private readonly Button _browseButton = new Button();
        /// <summary>
        /// Never null, because the setter maps null to empty. File.Exists and the text box
        /// therefore always get a string.
        /// </summary>
        private string _fileNameSelected = string.Empty;

        public event CheckChangedEventHandler CheckChanged;
        public event FileSelectionEventHandler FileNameChanged;

        public ProjectFileSelectionPanel()
        {
            _newRadioButton.Text = "Create a &new SID project";
            _newRadioButton.SetBounds(10, 10, 300, 22);
            _existingRadioButton.Text = "Open an &existing SID project";
            _existingRadioButton.SetBounds(10, 36, 300, 22);
            _newRadioButton.CheckedChanged += OptionCheckedChanged;
            _existingRadioButton.CheckedChanged += OptionCheckedChanged;
            _fileNameTextBox.SetBounds(10, 72, 300, 20);
            // Read-only, so a file name only gets in through Browse or the FileNameSelected
            // setter.
            _fileNameTextBox.ReadOnly = true;
            _browseButton.Text = "&Browse...";
            _browseButton.SetBounds(320, 70, 80, 23);
            // Stays disabled until an option is checked, because Browse opens a different dialog
            // for each option.
            _browseButton.Enabled = false;
            _browseButton.Click += delegate { Browse(); };
            Controls.AddRange(new Control[] { _newRadioButton, _existingRadioButton, _fileNameTextBox, _browseButton });
        }

        public string FileFilter { get; set; }

        public string FileNameSelected
        {
            get { return _fileNameSelected; }
            set
            {
                _fileNameSelected = value ?? string.Empty;
                _fileNameTextBox.Text = _fileNameSelected;
                // Raised on every set, even when the name does not change.
                if (FileNameChanged != null)
                    FileNameChanged();
            }
        }

        public bool IsOptionChosen
        {
            get { return OptionChosen != SidProjectDesignOption.None; }
        }

        public SidProjectDesignOption OptionChosen
        {
            get
            {
                if (_newRadioButton.Checked)
                    return SidProjectDesignOption.New;
                return _existingRadioButton.Checked ? SidProjectDesignOption.Existing : SidProjectDesignOption.None;
            }
            set
            {
                // Setting None unchecks both buttons. Setting New or Existing checks that button
                // and unchecks the other, and each Checked change runs OptionCheckedChanged.
                _newRadioButton.Checked = value == SidProjectDesignOption.New;
                _existingRadioButton.Checked = value == SidProjectDesignOption.Existing;
            }
        }

        private void OptionCheckedChanged(object sender, EventArgs e)
        {
            // When the choice switches, both buttons fire CheckedChanged, one turning on and one
            // turning off. Only the button turned on gets past this check, so CheckChanged is
            // raised once per switch.
            if (!((RadioButton)sender).Checked)
                return;
            _browseButton.Enabled = true;
            if (CheckChanged != null)
                CheckChanged();
        }

        /// <summary>
        /// A new project asks for the name to save it under, an existing one for the file to open.
        /// </summary>
        private void Browse()
        {
            // The cast gives both branches of the conditional the common FileDialog type, so one
            // using block disposes whichever dialog was made.
            using (FileDialog dialog = OptionChosen == SidProjectDesignOption.New ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dialog.Filter = FileFilter;
                // The dialog is pre-filled only with a file that exists, so an empty name, or a
                // name whose file has not been created yet, is not offered again.
                if (File.Exists(_fileNameSelected))
                    dialog.FileName = _fileNameSelected;
                // Cancel leaves the selection unchanged and raises nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    FileNameSelected = dialog.FileName;
            }
        }
    }
}
