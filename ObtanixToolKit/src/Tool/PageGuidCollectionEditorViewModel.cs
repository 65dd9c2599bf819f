using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The settings pages of a tool, each with a check box; those checked when the editor closes
    /// are the new list of page Guids, in the tool's order.
    /// </summary>
    public class PageGuidCollectionEditorViewModel
    {
        public PageGuidCollectionEditorViewModel(Guid[] guids, ToolDocument toolDocument)
        {
            Guid[] selected = guids ?? new Guid[0];
            Pages = new List<PageItem>();
            foreach (Settings.SettingsView view in toolDocument.SettingsViews)
            {
                foreach (Page page in view.Pages)
                {
                    Pages.Add(new PageItem(page, view.Name + ": " + page.Name, selected.Contains(page.Guid)));
                }
            }
        }

        public List<PageItem> Pages { get; private set; }

        public Guid[] Guids
        {
            get { return Pages.Where(item => item.IsSelected).Select(item => item.Page.Guid).ToArray(); }
        }

        public class PageItem
        {
            public PageItem(Page page, string name, bool isSelected)
            {
                Page = page;
                Name = name;
                IsSelected = isSelected;
            }

            public Page Page { get; private set; }

            public string Name { get; private set; }

            public bool IsSelected { get; set; }
        }
    }
}
