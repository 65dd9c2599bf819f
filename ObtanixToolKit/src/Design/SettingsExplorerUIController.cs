/*
 * Builds the Settings Editors tab: a list of the tool's settings views above a page explorer.
 * Selecting a view hands its pages to a PageCollectionUIController in design mode, and that
 * controller's ViewPageRequested becomes EditPageRequested, which carries the selected view along
 * with the page. Setting ToolDocument refills the list and selects its first view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The Settings Editors tab of the Design Tools window: the tool's settings editors (one per
    /// device) and the pages of the one selected, which are inserted, deleted, moved and renamed
    /// there like a view's pages; editing a page opens it in the settings editor designed.
    /// </summary>
    public class SettingsExplorerUIController : IDisposable
    {
        private readonly Panel _contentControl = new Panel();
        private readonly ListView _editorsListView = new ListView();
        private readonly ToolPageExplorer _pageExplorer = new ToolPageExplorer();
        private readonly PageCollectionUIController _pages;
        private ToolDocument _toolDocument;

        public event ToolExplorerUIController.PageSelectedHandler EditPageRequested;

        public SettingsExplorerUIController(ToolDocument toolDocument, IWin32Window owner, IServiceProvider serviceProvider, System.Windows.Window wpfOwner)
        {
            _editorsListView.Name = "_editorsListView";
            _editorsListView.View = View.List;
            _editorsListView.MultiSelect = false;
            _editorsListView.HideSelection = false;
            _editorsListView.Dock = DockStyle.Top;
            _editorsListView.Height = 120;
            _editorsListView.SelectedIndexChanged += (sender, e) => ShowPages();
            _pageExplorer.Dock = DockStyle.Fill;
            _pages = new PageCollectionUIController(_pageExplorer, _pageExplorer);
            _pages.IsDesignMode = true;
            _pages.ViewPageRequested += PageRequested;
            // Docked controls are laid out from the last one added: the Settings Editors heading
            // on top, the list below it, then the Pages heading, and the explorer fills the rest.
            _contentControl.Controls.Add(_pageExplorer);
            _contentControl.Controls.Add(new Label { Text = "Pages", Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.BottomLeft });
            _contentControl.Controls.Add(_editorsListView);
            _contentControl.Controls.Add(new Label { Text = "Settings Editors", Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.BottomLeft });
            // Goes through the setter, so the list and the pages are filled at construction.
            ToolDocument = toolDocument;
        }

        public void Dispose()
        {
            // Leaves the page controller with no pages.
            _pages.Pages = null;
        }

        public Control ContentControl
        {
            get { return _contentControl; }
        }

        /// <summary>
        /// The tool whose settings editors are shown.
        /// </summary>
        public ToolDocument ToolDocument
        {
            set
            {
                _toolDocument = value;
                _editorsListView.Items.Clear();
                foreach (SettingsView view in _toolDocument.SettingsViews)
                {
                    _editorsListView.Items.Add(new ListViewItem(view.ToString()) { Tag = view });
                }
                // Selecting the first view raises SelectedIndexChanged, which already shows its
                // pages. The explicit ShowPages call also covers an empty list, where the page
                // controller is given null.
                if (_editorsListView.Items.Count > 0)
                {
                    _editorsListView.Items[0].Selected = true;
                }
                ShowPages();
            }
        }

        private SettingsView SelectedView
        {
            get { return _editorsListView.SelectedItems.Count == 0 ? null : (SettingsView)_editorsListView.SelectedItems[0].Tag; }
        }

        private void ShowPages()
        {
            SettingsView view = SelectedView;
            // With no view selected, the page controller is given null.
            _pages.Pages = view == null ? null : view.Pages;
        }

        private void PageRequested(Page page)
        {
            // Dropped when nobody listens or no view is selected; the handler gets the view first,
            // then the page.
            if (EditPageRequested != null && SelectedView != null)
            {
                EditPageRequested(SelectedView, page);
            }
        }
    }
}
