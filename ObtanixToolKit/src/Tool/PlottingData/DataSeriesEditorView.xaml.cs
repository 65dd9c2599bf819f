using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool.PlottingData
{
	/// <summary>
	/// Interaction logic for DataSeriesEditorView.xaml
	/// </summary>
	public partial class DataSeriesEditorView : Window
	{
		public DataSeriesEditorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The main window becomes the owner, so this editor stays in front of it.
		/// </summary>
		public DataSeriesEditorView(ObservableCollection<DataSeries> dataSeriesCollection) : this()
		{
			Owner = Application.Current.MainWindow;
			dataSeriesCollection.CollectionChanged += DataSeriesCollection_CollectionChanged;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
		}

		void DataSeriesCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// If an item was added, select it
					_listBox.SelectedIndex = e.NewStartingIndex;
					break;
				case NotifyCollectionChangedAction.Remove:
					// If an item was removed, select the previous item, i.e. what used to be selected
					_listBox.SelectedIndex = e.OldStartingIndex;
					break;
				default:
					break;
			}
		}
	}
}
