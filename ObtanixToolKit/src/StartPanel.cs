/*
 * Builds a two-column start screen of link labels: a Tools group and a Settings group. Each group
 * holds fixed action links followed by links to recently used files read from
 * ApplicationProperties.Singleton. Clicking a link only raises one of the panel's events, so the
 * host window does the actual creating or opening. QueryFiles can be called again at any time to
 * rebuild the recent-file links while the action links stay in place. The device-settings link
 * starts disabled until AllowSettingsCreationFromDevice enables it.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// What the main window shows while no tool is open: links to create or open a tool (and the
    /// recent tools), to save a device's settings to a new file or open a settings file (and the
    /// recent settings files). Creating a tool is for developers (SetLinkLabelsVisibility); saving
    /// from a device waits for the shared serial host (AllowSettingsCreationFromDevice).
    /// </summary>
    public class StartPanel : UserControl
    {
        private readonly FlowLayoutPanel _toolLinks = NewGroup();
        private readonly FlowLayoutPanel _settingsLinks = NewGroup();
        private readonly LinkLabel _createToolLink;
        private readonly LinkLabel _openToolLink;
        private readonly LinkLabel _newSettingsLink;
        private readonly LinkLabel _openSettingsLink;

        public event MethodInvoker CreateToolRequested;

        /// <summary>
        /// With the tool file's path, or null for the user to pick one.
        /// </summary>
        public event Action<string> OpenToolRequested;

        public event MethodInvoker NewSettingsRequested;

        public event Action EditSettingsRequested;

        public event Action<string> OpenSettingsFileRequested;

        public StartPanel()
        {
            _createToolLink = NewLink("_createToolLink", "Create a new tool", delegate { Raise(CreateToolRequested); });
            _openToolLink = NewLink("_openToolLink", "Open a tool...", delegate { Raise(OpenToolRequested, null); });
            _newSettingsLink = NewLink("_newSettingsLink", "Save the settings of a device to a new file...", delegate { Raise(NewSettingsRequested); });
            // The open-settings link raises EditSettingsRequested, while each recent settings file
            // link raises OpenSettingsFileRequested with its path.
            _openSettingsLink = NewLink("_openSettingsLink", "Open a settings file...", delegate { Raise(EditSettingsRequested); });
            _newSettingsLink.Enabled = false;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.Controls.Add(NewBox("Tools", _toolLinks), 0, 0);
            table.Controls.Add(NewBox("Settings", _settingsLinks), 1, 0);
            Controls.Add(table);
            QueryFiles();
        }

        /// <summary>
        /// Shows or hides the links for developers (creating a tool).
        /// </summary>
        public void SetLinkLabelsVisibility(bool visible)
        {
            _createToolLink.Visible = visible;
        }

        public void AllowSettingsCreationFromDevice(bool allow)
        {
            _newSettingsLink.Enabled = allow;
        }

        /// <summary>
        /// Lists the recent tools and settings files again (those that still exist).
        /// </summary>
        public void QueryFiles()
        {
            ApplicationProperties properties = ApplicationProperties.Singleton;
            // A null MRU count is treated as zero, so no recent files are listed, but the action
            // links still show.
            Fill(_toolLinks, new[] { _createToolLink, _openToolLink }, properties.ToolMRUList, properties.ToolMruCount ?? 0, path => Raise(OpenToolRequested, path));
            Fill(_settingsLinks, new[] { _newSettingsLink, _openSettingsLink }, properties.SettingsMRUList, properties.SettingsMruCount ?? 0, path => Raise(OpenSettingsFileRequested, path));
        }

        private static void Fill(FlowLayoutPanel group, LinkLabel[] actions, StringCollection recentFiles, int count, Action<string> open)
        {
            group.SuspendLayout();
            // Every control other than the action links is a recent-file link from an earlier
            // call. These are removed and disposed so that repeated calls do not pile them up and
            // their window handles are released.
            foreach (Control recent in group.Controls.Cast<Control>().Except(actions).ToList())
            {
                group.Controls.Remove(recent);
                recent.Dispose();
            }
            // This is only true on the first call, because the action links are never removed.
            // Adding them here puts them at the top, ahead of the recent files.
            if (group.Controls.Count == 0)
            {
                group.Controls.AddRange(actions);
            }
            // File.Exists is applied before Take, so a missing file does not use up a slot. For
            // example, with [a, missing b, c] and a count of 2, links for a and c are shown.
            foreach (string path in recentFiles.Cast<string>().Where(File.Exists).Take(count))
            {
                // Each link's delegate captures its own copy of the path.
                string file = path;
                LinkLabel link = NewLink(null, Path.GetFileName(file), delegate { open(file); });
                // The Tag keeps the full path, while the link text shows only the file name.
                link.Tag = file;
                group.Controls.Add(link);
            }
            group.ResumeLayout();
        }

        private static FlowLayoutPanel NewGroup()
        {
            return new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        }

        private static GroupBox NewBox(string text, Control content)
        {
            var box = new GroupBox { Text = text, Dock = DockStyle.Fill, Padding = new Padding(8) };
            box.Controls.Add(content);
            return box;
        }

        private static LinkLabel NewLink(string name, string text, LinkLabelLinkClickedEventHandler clicked)
        {
            var link = new LinkLabel { Name = name, Text = text, AutoSize = true, Margin = new Padding(3, 3, 3, 6) };
            link.LinkClicked += clicked;
            return link;
        }

        /// <summary>
        /// The three Raise overloads match the three delegate types of the events. When there is no
        /// subscriber, the click does nothing.
        /// </summary>
        private static void Raise(MethodInvoker handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        private static void Raise(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        private static void Raise(Action<string> handler, string path)
        {
            if (handler != null)
            {
                handler(path);
            }
        }
    }
}
