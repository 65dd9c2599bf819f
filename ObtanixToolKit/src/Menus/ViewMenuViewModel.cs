using System.Windows;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The View menu: the trend window of the open tool and the search of the view's pages; the
    /// design tools and the page history are the main window's commands.
    /// </summary>
    public class ViewMenuViewModel
    {
        private readonly Window _owner;
        private readonly App _app;

        public ViewMenuViewModel(Window owner, App app)
        {
            _owner = owner;
            _app = app;
        }

        public bool CanShowTrendWindow()
        {
            return _app.IsToolOpen();
        }

        /// <summary>
        /// The main window shows the trend window when it is asked for the trend service.
        /// </summary>
        public void ShowTrendWindow()
        {
            _app.GetService(typeof(ITrendService));
        }

        public bool CanSearchPages()
        {
            return _app.ViewSelected;
        }

        /// <summary>
        /// Opens a search window over the pages of the view shown; a result chosen there is gone
        /// to.
        /// </summary>
        public void SearchPages()
        {
            var viewModel = new SearchViewModel(false);
            new SearchPages(_app, viewModel, null);
            new SearchView { Owner = _owner, DataContext = viewModel }.Show();
        }
    }
}
