using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The recent files a menu lists (MruMenuItem): the first DisplayableCount of the list,
    /// numbered from 1.
    /// </summary>
    public class MruMenuViewModel
    {
        public MruMenuViewModel(StringCollection mruList, int displayableCount)
        {
            MruList = mruList;
            DisplayableCount = displayableCount;
        }

        public StringCollection MruList { get; set; }

        public int DisplayableCount { get; set; }

        public List<RecentFile> RecentFiles
        {
            get
            {
                if (MruList == null)
                {
                    return null;
                }
                return MruList.Cast<string>().Take(DisplayableCount).Select((path, index) => new RecentFile(index + 1, path)).ToList();
            }
        }

        /// <summary>
        /// One recent file with its number in the menu.
        /// </summary>
        public class RecentFile
        {
            public RecentFile(int number, string filepath)
            {
                Number = number;
                Filepath = filepath;
            }

            public int Number { get; private set; }

            public string Filepath { get; private set; }
        }
    }
}
