/*
 * Hosts one settings view in a window with a page list, a status strip and a File menu. It
 * switches between running the pages against an open settings file and laying them out on a design
 * surface. Picking a page calls ShowPage. In run mode ShowPage hands the page to the page view; in
 * design mode it saves the previous layout, closes that surface and builds a fresh one holding the
 * page's controls. Whether a HostSurfaceManager is set decides the mode. The form also serves its
 * pages as a service provider, answering its own services and the tool document and passing every
 * other request on.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// A settings editor the tool designs for one device (a SettingsView of the tool): its pages
    /// listed on the left, the one chosen on the right. In run mode the page's controls edit the
    /// settings file opened; in design mode the page is laid out on a design surface.
    /// </summary>
    public class DesignedEditorForm : Form, IServiceProvider, IWriteConstraintChangeService, IWin32WindowService
    {
        private readonly ToolDocument _toolDocument;
        private readonly SettingsView _settingsView;
        private readonly IServiceProvider _serviceProvider;
        private readonly ListBox _pageList = new ListBox();
        private readonly SettingsPageView _pageView;
        private readonly Panel _designPanel = new Panel();
        private readonly StatusStrip _statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel();
        private readonly MenuStrip _menuStrip = new MenuStrip();
        private SettingsFile _settingsFile;
        private HostSurfaceManager _hostSurfaceManager;
        private DesignSurface _designSurface;
        /// <summary>
        /// ShowPage sets _designSurface and _designedPage together and CloseDesignSurface clears
        /// them together; SaveDesign needs both.
        /// </summary>
        private Page _designedPage;

        public DesignedEditorForm(ToolDocument toolDocument, SettingsView settingsView, IServiceProvider serviceProvider)
        {
            _toolDocument = toolDocument;
            _settingsView = settingsView;
            _serviceProvider = serviceProvider;
            _pageView = new SettingsPageView(settingsView);
            Text = settingsView + " - Settings Editor";
            Icon = Resources.ToolkitDocIcon;
            ClientSize = new System.Drawing.Size(760, 520);
            _pageList.Dock = DockStyle.Left;
            _pageList.Width = 160;
            _pageList.IntegralHeight = false;
            _pageList.Name = "_pageList";
            // Changing the selection is how pages get shown, so GoToPage calls ShowPage directly
            // only when the selection would not change.
            _pageList.SelectedIndexChanged += (sender, e) => ShowPage(_pageList.SelectedItem as Page);
            _pageView.Dock = DockStyle.Fill;
            _designPanel.Dock = DockStyle.Fill;
            _designPanel.Visible = false;
            _statusStrip.Items.Add(_statusLabel);
            var fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add(new ToolStripMenuItem("&Save", Resources.Save, (sender, e) => SaveFile(), Keys.Control | Keys.S));
            fileMenu.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (sender, e) => Close()));
            _menuStrip.Items.Add(fileMenu);
            // The order of adding matters for docking: the menu, status strip and list are added
            // later, so they claim their edges first, and the fill controls take the space left
            // over.
            Controls.Add(_pageView);
            Controls.Add(_designPanel);
            Controls.Add(_pageList);
            Controls.Add(_statusStrip);
            Controls.Add(_menuStrip);
            MainMenuStrip = _menuStrip;
            foreach (Page page in settingsView.Pages)
            {
                _pageList.Items.Add(page);
            }
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.DesignedSettingsWindowPosition);
        }

        public SettingsView SettingsView
        {
            get { return _settingsView; }
        }

        /// <summary>
        /// The path of the settings file open; null when none is (as in design mode).
        /// </summary>
        public string FileName
        {
            get { return _settingsFile == null ? null : _settingsFile.FilePath; }
        }

        public void OpenFile(SettingsFile settingsFile)
        {
            // The previous file's parameters are withdrawn from the page view before the new
            // file's are offered, so the view is not left holding the old file.
            if (_settingsFile != null)
            {
                _pageView.NotifyParametersUnavailable(_settingsFile);
            }
            _settingsFile = settingsFile;
            Text = System.IO.Path.GetFileName(settingsFile.FilePath) + " - " + _settingsView + " - Settings Editor";
            _pageView.NotifyParametersAvailable(settingsFile);
        }

        public void GoToRunMode()
        {
            // The layout is saved while the surface still exists. The manager is cleared before
            // ShowPage runs, so the page goes to the run-mode view.
            SaveDesign();
            CloseDesignSurface();
            _hostSurfaceManager = null;
            _designPanel.Visible = false;
            _pageView.Visible = true;
            // Keeps the page that was selected and falls back to the first page when nothing is
            // selected; with no pages at all, null is shown.
            ShowPage(_pageList.SelectedItem as Page ?? FirstPage());
        }

        public void GoToDesignMode(HostSurfaceManager hostSurfaceManager)
        {
            _hostSurfaceManager = hostSurfaceManager;
            _pageView.GoToPage(null);
            _pageView.Visible = false;
            _designPanel.Visible = true;
            ShowPage(_pageList.SelectedItem as Page ?? FirstPage());
        }

        public void GoToPage(Page page)
        {
            // Selecting a different page raises SelectedIndexChanged, which shows it. Selecting
            // the same page again raises nothing, so that page is shown directly.
            if (_pageList.SelectedItem != page)
            {
                _pageList.SelectedItem = page;
            }
            else
            {
                ShowPage(page);
            }
        }

        /// <summary>
        /// Keeps where the controls of the page designed were put.
        /// </summary>
        public void SaveDesign()
        {
            // There is nothing to save outside design mode or when no page is on the surface.
            if (_designSurface == null || _designedPage == null)
            {
                return;
            }
            var host = (IDesignerHost)_designSurface.GetService(typeof(IDesignerHost));
            // Only direct children of the root are visited, and only those tagged with a
            // descriptor have their location copied into it.
            foreach (Control control in ((Control)host.RootComponent).Controls)
            {
                var descriptor = control.Tag as IControlDescriptor;
                if (descriptor != null)
                {
                    descriptor.Location = control.Location;
                }
            }
        }

        /// <summary>
        /// This hides Control's GetService rather than overriding it, so it answers only when
        /// called through this type or through IServiceProvider.
        /// </summary>
        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService) || serviceType == typeof(IWin32WindowService))
            {
                return this;
            }
            if (serviceType == typeof(ToolDocument))
            {
                return _toolDocument;
            }
            // Any other type goes to the provider passed to the constructor.
            return _serviceProvider.GetService(serviceType);
        }

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            _statusLabel.Text = displayableWriteConstraint;
        }

        public IWin32Window GetParentWindow()
        {
            return this;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Asks only when the user closes the window and the file has unsaved changes; closing
            // for any other reason goes ahead without asking.
            if (_settingsFile != null && _settingsFile.HasChanged && e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult answer = MessageBox.Show(this, "Do you want to save the changes to " + System.IO.Path.GetFileName(_settingsFile.FilePath) + "?",
                                                      ToolKitApplication.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Cancel, or Yes followed by a failed save, keeps the form open; No closes it
                // without saving.
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveFile()))
                {
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // As in GoToRunMode, the layout is saved before the surface is closed, and the
                // open file's parameters are then withdrawn from the page view.
                SaveDesign();
                CloseDesignSurface();
                if (_settingsFile != null)
                {
                    _pageView.NotifyParametersUnavailable(_settingsFile);
                }
            }
            base.Dispose(disposing);
        }

        private Page FirstPage()
        {
            // Returns the first page the view enumerates, or null when it has none.
            foreach (Page page in _settingsView.Pages)
            {
                return page;
            }
            return null;
        }

        private void ShowPage(Page page)
        {
            // No manager means run mode.
            if (_hostSurfaceManager == null)
            {
                _pageView.GoToPage(page);
                return;
            }
            // The previous page's layout is saved and its surface disposed before a new one is
            // built, so only one surface exists at a time.
            SaveDesign();
            CloseDesignSurface();
            _designedPage = page;
            // With no page, _designedPage stays null and the design panel stays empty.
            if (page == null)
            {
                return;
            }
            _designSurface = _hostSurfaceManager.CreatePageSurface(this);
            var host = (IDesignerHost)_designSurface.GetService(typeof(IDesignerHost));
            var root = (Control)host.RootComponent;
            // Each control is added to the designer's container so the surface can select and move
            // it, and under the root control so it appears there.
            foreach (Control control in page.GetContents(true, this))
            {
                host.Container.Add(control);
                root.Controls.Add(control);
            }
            var changes = (IComponentChangeService)_designSurface.GetService(typeof(IComponentChangeService));
            // Deleting a control on the surface also removes it from the page; CloseDesignSurface
            // detaches this handler.
            changes.ComponentRemoved += DesignedComponentRemoved;
            var view = (Control)_designSurface.View;
            view.Dock = DockStyle.Fill;
            _designPanel.Controls.Add(view);
        }

        private void DesignedComponentRemoved(object sender, ComponentEventArgs e)
        {
            var control = e.Component as Control;
            if (control != null && _designedPage != null)
            {
                _designedPage.RemoveControl(control);
            }
        }

        private void CloseDesignSurface()
        {
            if (_designSurface != null)
            {
                var changes = (IComponentChangeService)_designSurface.GetService(typeof(IComponentChangeService));
                changes.ComponentRemoved -= DesignedComponentRemoved;
                _designPanel.Controls.Clear();
                _designSurface.Dispose();
                _designSurface = null;
            }
            // _designedPage is cleared even when no surface existed, so a later SaveDesign finds
            // nothing to save.
            _designedPage = null;
        }

        private bool SaveFile()
        {
            // With no file open there is nothing to save, and the call counts as success, so
            // closing goes ahead.
            if (_settingsFile == null)
            {
                return true;
            }
            bool saved = false;
            string failure = null;
            try
            {
                // Save reports through callbacks: success sets saved and failure records the
                // reason. A thrown exception is treated as a failure with its message.
                _settingsFile.Save(() => saved = true, reason => failure = reason, this);
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            // saved is read right after Save returns, so only a success reported during the call
            // counts.
            if (failure != null)
            {
                Trace.WriteLine("Saving " + _settingsFile.FilePath + " failed: " + failure);
                MessageBox.Show(this, "The file could not be saved: " + failure, ToolKitApplication.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return saved;
        }
    }
}
