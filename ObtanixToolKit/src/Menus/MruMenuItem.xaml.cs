namespace Obtanix.ToolKit.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// A separator placed in a menu that expands into the list of recently used files
    /// each time the parent menu is opened.
    /// </summary>
    public partial class MruMenuItem : Separator
    {
        /// <summary>
        /// Separator appended after the recent file entries.
        /// </summary>
        private Separator _separator;

        /// <summary>
        /// The menu items inserted for the recent files.
        /// </summary>
        private List<MenuItem> _menuItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="MruMenuItem"/> class.
        /// </summary>
        public MruMenuItem()
        {
            this._menuItems = new List<MenuItem>();
            // The parent menu is only known once the element is loaded; Loaded can fire again
            // after the element is reattached, which is why the hook checks for a changed parent.
            this.Loaded += (sender, eventArgs) => this.HookParentMenu();
        }

        /// <summary>
        /// Delegate used to build the text of a recent file menu entry.
        /// </summary>
        public delegate string GetMenuItemTextDelegate(int index, string filepath);

        /// <summary>
        /// Gets or sets a value indicating whether an empty list is still shown as a separator.
        /// </summary>
        public bool ShowEmptyMruAsSeparator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a separator is appended after the list.
        /// </summary>
        public bool AppendMruListSeparator { get; set; }

        /// <summary>
        /// Gets or sets the command executed when a recent file entry is clicked.
        /// </summary>
        public RoutedCommand Command { get; set; }

        private MruMenuViewModel MruMenuViewModel
        {
            get
            {
                return (MruMenuViewModel)this.DataContext;
            }
        }

        private MenuItem ParentMenu { get; set; }

        private void SetMenuItems()
        {
            this.RemoveMenuItems();
            this.InsertMenuItems();
        }

        private void HookParentMenu()
        {
            MenuItem parent = this.Parent as MenuItem;
            if (parent == null)
            {
                // The entries are inserted into the parent's Items, so this element must sit
                // directly inside a MenuItem.
                throw new Exception("Parent must be a MenuItem");
            }

            // A repeated Loaded event with the same parent must not subscribe a second time, or
            // each opening would rebuild the list twice.
            if (this.ParentMenu == parent)
            {
                return;
            }

            if (this.ParentMenu != null)
            {
                this.ParentMenu.SubmenuOpened -= new RoutedEventHandler(this._FileMenu_SubmenuOpened);
            }

            this.ParentMenu = parent;
            this.ParentMenu.SubmenuOpened += new RoutedEventHandler(this._FileMenu_SubmenuOpened);
        }

        private void RemoveMenuItems()
        {
            if (this._separator != null)
            {
                // Earlier entries are removed before new ones are inserted so that each opening
                // shows only the current list.
                this.ParentMenu.Items.Remove(this._separator);
            }

            if (this._menuItems != null)
            {
                foreach (MenuItem menuItem in this._menuItems)
                {
                    this.ParentMenu.Items.Remove(menuItem);
                }

                this._menuItems.Clear();
            }

            this._separator = null;
        }

        private void InsertMenuItems()
        {
            if (this.MruMenuViewModel == null || this.MruMenuViewModel.RecentFiles == null || this.MruMenuViewModel.RecentFiles.Count == 0)
            {
                if (!this.ShowEmptyMruAsSeparator)
                {
                    // An empty list hides this separator unless ShowEmptyMruAsSeparator is set; a
                    // non-empty list makes it visible again.
                    this.Visibility = Visibility.Collapsed;
                }

                return;
            }

            this.Visibility = Visibility.Visible;
            // Entries go directly after this separator. If it sits at position 3, the first file
            // goes to 4, the second to 5, and the closing separator after the last file.
            int index = this.ParentMenu.Items.IndexOf(this);
            foreach (MruMenuViewModel.RecentFile recentFile in this.MruMenuViewModel.RecentFiles)
            {
                // The leading underscore turns the number into the access key, so recent file 2
                // shows as "2 path" with 2 as the shortcut key.
                string header = "_" + recentFile.Number + " " + recentFile.Filepath;
                MenuItem menuItem = new MenuItem() { Header = header };
                menuItem.Command = this.Command;
                menuItem.CommandParameter = recentFile.Filepath;
                this.ParentMenu.Items.Insert(++index, menuItem);
                this._menuItems.Add(menuItem);
            }

            if (this.AppendMruListSeparator)
            {
                this._separator = new Separator();
                this.ParentMenu.Items.Insert(++index, this._separator);
            }
        }

        private void _FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            this.SetMenuItems();
        }
    }
}
