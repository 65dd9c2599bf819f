using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// The wizard page of SidSpecSelectorView: the SID specifications found in the user's SID
    /// folders, one line each (the first file of each specification), to pick one from.
    /// </summary>
    public class SidSpecSelectorPanel : UserControl
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _owner;
        private readonly ISidDocumentProvider _sidProvider;
        private readonly Label _messageLabel = new Label();
        private readonly ListView _listView = new ListView();
        private readonly Button _foldersButton = new Button();
        private ISidDocument _sidDocument;
        private string _sidDocumentFile;

        /// <summary>
        /// The user chose a specification by double-clicking it.
        /// </summary>
        public event Action<ISidDocument> SidSelected;

        /// <summary>
        /// True when a specification is selected.
        /// </summary>
        public event Action<bool> SidSelectionChanged;

        /// <summary>
        /// The selected SID file could not be opened.
        /// </summary>
        public event Action<string> SidCreationError;

        public SidSpecSelectorPanel(IServiceProvider serviceProvider, Window owner)
        {
            _serviceProvider = serviceProvider;
            _owner = owner;
            _sidProvider = (ISidDocumentProvider)serviceProvider.GetService(typeof(ISidDocumentProvider));

            _messageLabel.Dock = DockStyle.Top;
            _messageLabel.Height = 36;
            _messageLabel.Text = "Select an application Service Interface Definition (SID) to associate with your tool.";
            _listView.Dock = DockStyle.Fill;
            _listView.View = View.Details;
            _listView.FullRowSelect = true;
            _listView.HideSelection = false;
            _listView.MultiSelect = false;
            _listView.Name = "_listView";
            _listView.Columns.Add("Application", 200);
            _listView.Columns.Add("Specification", 150);
            _listView.SelectedIndexChanged += ListViewSelectedIndexChanged;
            _listView.DoubleClick += ListViewDoubleClick;
            _foldersButton.Text = "SID &Folders...";
            _foldersButton.Dock = DockStyle.Bottom;
            _foldersButton.Click += delegate { EditSidFolders(); };
            Controls.Add(_listView);
            Controls.Add(_messageLabel);
            Controls.Add(_foldersButton);
            Size = new System.Drawing.Size(380, 260);
            PopulateList();
        }

        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        /// <summary>
        /// The SID of the selected specification, opened once per selection; null when none is
        /// selected or it cannot be opened (SidCreationError tells why).
        /// </summary>
        public ISidDocument SidDocument
        {
            get
            {
                if (_listView.SelectedItems.Count == 0)
                {
                    return null;
                }
                string fileName = ((SidFileProperties)_listView.SelectedItems[0].Tag).FileName;
                if (_sidDocument == null || _sidDocumentFile != fileName)
                {
                    try
                    {
                        _sidDocument = _sidProvider.OpenSidDocument(fileName);
                        _sidDocumentFile = fileName;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("SidSpecSelectorPanel: Sid Creation Error\n" + e);
                        _sidDocument = null;
                        if (SidCreationError != null)
                        {
                            SidCreationError("The SID file " + fileName + " could not be opened: " + e.Message);
                        }
                    }
                }
                return _sidDocument;
            }
        }

        /// <summary>
        /// Lists each specification once: of several files with one specification, the first
        /// the provider gives.
        /// </summary>
        private void PopulateList()
        {
            _listView.Items.Clear();
            var specifications = new HashSet<string>();
            foreach (SidFileProperties properties in _sidProvider.GetSidFileProperties())
            {
                if (specifications.Add(properties.Specification))
                {
                    var item = new ListViewItem(new[] { properties.Description, properties.Specification }) { Tag = properties };
                    _listView.Items.Add(item);
                }
            }
            if (_listView.Items.Count > 0)
            {
                _listView.Items[0].Selected = true;
            }
        }

        private void ListViewSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SidSelectionChanged != null)
            {
                SidSelectionChanged(_listView.SelectedItems.Count > 0);
            }
        }

        private void ListViewDoubleClick(object sender, EventArgs e)
        {
            if (_listView.SelectedItems.Count > 0 && SidSelected != null)
            {
                ISidDocument sidDocument = SidDocument;
                if (sidDocument != null)
                {
                    SidSelected(sidDocument);
                }
            }
        }

        /// <summary>
        /// The folders the SIDs are looked for in, edited as the SID selection dialog edits them.
        /// </summary>
        private void EditSidFolders()
        {
            new SidSpecSelectorViewModel(_serviceProvider, _owner).Browse();
            PopulateList();
        }
    }
}
