using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The search window: the text to look for, and the results its SearchViewModel (the data
    /// context) finds; a double-clicked result is gone to.
    /// </summary>
    public partial class SearchView : Window
    {
        public SearchView()
        {
            InitializeComponent();
        }

        private SearchViewModel ViewModel
        {
            get { return (SearchViewModel)DataContext; }
        }

        private void SearchClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel.CanSearch(_searchText.Text))
            {
                ViewModel.Search(_searchText.Text);
            }
        }

        private void ResultDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.CanNavigateToSearchResult())
            {
                ViewModel.NavigateToSearchResult();
            }
        }
    }
}
