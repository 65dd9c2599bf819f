/*
 * Switches a grid at run time between two layouts: a vertical one of three rows (top, splitter,
 * content panel) in one column, and a horizontal one of one row and three columns in that same
 * order. The Orientation property keeps no field of its own. Its getter reads the state back from
 * the grid's row count, and its setter rebuilds the row and column definitions and moves the
 * splitter and content panel into place.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Interaction logic for NetworkSelectionView.xaml
    /// </summary>
    public partial class NetworkSelectionView : UserControl
    {
        public NetworkSelectionView()
        {
            InitializeComponent();
        }

        #region Orientation

        /// <summary>
        /// The attribute only informs designers and serializers; the starting orientation comes
        /// from the definitions the grid is built with.
        /// </summary>
        [DefaultValue(Orientation.Vertical)]
        public Orientation Orientation
        {
            get
            {
                // One row means the horizontal layout, and two or more, such as the three rows of
                // the vertical layout, mean vertical.
                if (this._grid.RowDefinitions.Count <= 1)
                {
                    return Orientation.Horizontal;
                }

                return Orientation.Vertical;
            }

            set
            {
                // Without this check, setting the current value again would add a second pair of
                // definitions and then call RemoveAt(1) on a collection with only one entry, which
                // throws ArgumentOutOfRangeException.
                if (value == this.Orientation)
                {
                    return;
                }

                if (value == Orientation.Horizontal)
                {
                    this._grid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Star);
                    this._grid.ColumnDefinitions[0].Width = GridLength.Auto;

                    ColumnDefinition splitterColumn = new ColumnDefinition();
                    splitterColumn.Width = new GridLength(2.0);

                    ColumnDefinition bottomColumn = new ColumnDefinition();
                    bottomColumn.Width = new GridLength(1.0, GridUnitType.Star);

                    this._grid.ColumnDefinitions.Add(splitterColumn);
                    this._grid.ColumnDefinitions.Add(bottomColumn);

                    Grid.SetColumn(this._contentPanel, 2);
                    Grid.SetColumn(this._splitter, 1);
                    Grid.SetRow(this._contentPanel, 0);
                    Grid.SetRow(this._splitter, 0);

                    this._splitter.Height = Double.NaN;

                    // Both calls use index 1 because the first removal shifts the old third row
                    // down into that slot, so rows 1 and 2 both go.
                    this._grid.RowDefinitions.RemoveAt(1);
                    this._grid.RowDefinitions.RemoveAt(1);
                }
                else
                {
                    this._grid.RowDefinitions[0].Height = GridLength.Auto;
                    this._grid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);

                    RowDefinition splitterRow = new RowDefinition();
                    splitterRow.Height = new GridLength(2.0);

                    RowDefinition bottomRow = new RowDefinition();
                    bottomRow.Height = new GridLength(1.0, GridUnitType.Auto);

                    this._grid.RowDefinitions.Add(splitterRow);
                    this._grid.RowDefinitions.Add(bottomRow);

                    Grid.SetColumn(this._contentPanel, 0);
                    Grid.SetColumn(this._splitter, 0);
                    Grid.SetRow(this._contentPanel, 2);
                    Grid.SetRow(this._splitter, 1);

                    this._splitter.Height = 4.0;

                    this._grid.ColumnDefinitions.RemoveAt(1);
                    this._grid.ColumnDefinitions.RemoveAt(1);
                }
            }
        }

        #endregion
    }
}
