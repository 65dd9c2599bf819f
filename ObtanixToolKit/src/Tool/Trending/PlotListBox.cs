/*
 * An owner-drawn list box that shows the plots of a PlotCollection. It keeps the base ListBox item
 * list as a mirror of that collection: it listens to the collection's ListChanged event and adds,
 * removes or rebuilds base items to match. Each row is drawn as a small square, which is either a
 * state icon or the plot's colour, followed by the plot's label. Selection is also adjusted on
 * focus, on right-click, when a plot is added and before the selected plot is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Represents a ListBox of Plots.
    /// </summary>
    [Serializable()]
    internal class PlotListBox : ListBox, ISerializable
    {

        #region Constructors
        /// <summary>
        /// Holds the plots that are shown; base.Items only mirrors it, and the row drawing code
        /// reads from this collection.
        /// </summary>
        private PlotCollection _plotCollection = new PlotCollection();

        /// <summary>
        /// Initializes a new instance of the PlotListBox class.
        /// </summary>
        public PlotListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.SelectionMode = SelectionMode.One;
            // The subscription made here is what keeps base.Items in step with the collection.
            _plotCollection.ListChanged += new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// When a derived class overrides GetObjectData, it must also call the 
        /// base class implementation of GetObjectData to ensure that the base 
        /// class's data also gets serialized.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Deserialization runs the default constructor, so the control comes back with an empty
        /// collection that already has its change handler attached.
        /// </summary>
        private PlotListBox(SerializationInfo info, StreamingContext context)
            :this()
        {
        }


        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Remove the PlotCollectionChangedHandler
                    _plotCollection.ListChanged -= new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The DefaultValue attribute matches the value set in the constructor, so the designer
        /// treats OwnerDrawFixed as the default and does not write it out.
        /// </summary>
        [System.ComponentModel.DefaultValue(DrawMode.OwnerDrawFixed)]
        public override DrawMode DrawMode
        {
            get
            {
                return base.DrawMode;
            }
            set
            {
                base.DrawMode = value;
            }
        }
        
        /// <summary>
        /// The DefaultValue attribute matches the single-selection mode set in the constructor.
        /// </summary>
        [System.ComponentModel.DefaultValue(SelectionMode.One)]
        public override SelectionMode SelectionMode
        {
            get
            {
                return base.SelectionMode;
            }
            set
            {
                base.SelectionMode = value;
            }
        }

        public PlotCollection Items
        {
            get
            {
                return _plotCollection;
            }
            set
            {
                // The handler is moved from the old collection to the new one so that only the
                // current collection drives the base list, and the base list is rebuilt so it
                // shows the new contents.
                _plotCollection.ListChanged -= new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
                _plotCollection = value;
                ResetBaseList();
                _plotCollection.ListChanged += new PlotCollection.PlotListChangedEventHandler(_plotCollection_ListChanged);
            }
        }

        public new Plot SelectedItem
        {
            get
            {
                // Base items are always Plot instances, so the cast returns null only when nothing
                // is selected.
                return base.SelectedItem as Plot;                
            }
            set
            {
                base.SelectedItem = value;                
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // When the control receives focus with nothing selected, the first plot is selected so
            // there is a current plot from the start.
            if (SelectedIndex < 0 && base.Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Selects the row under the cursor before base handling. If no row is under the
                // cursor, IndexFromPoint returns -1 and the selection is cleared.
                SelectedIndex = IndexFromPoint(new Point(e.X, e.Y));
            }
            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            
            /*
             * This prevents the function from trying to draw itmes that do not exist.
             */
            if (e.Index < 0 || e.Index >= this.Items.Count)
            {
                return;
            }

            e.DrawBackground();
            e.DrawFocusRectangle();

            // The square's side is the row height minus 3. For a 16-pixel row this gives a 13x13
            // square at (X+1, Y+1), and the text then starts at X+17.
            Rectangle colorBounds = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
            Plot plot = Items[e.Index];
            switch (plot.State)
            {
                case ParameterValueLog.ParameterValueLogState.Error:
                    e.Graphics.DrawImage(Resources.Error, colorBounds);
                    break;
                case ParameterValueLog.ParameterValueLogState.NotAuthorized:
                    e.Graphics.DrawImage(Resources.Lock, colorBounds);
                    break;
                default:                    
                    e.Graphics.FillRectangle(new SolidBrush(plot.Color.DrawingColor), colorBounds);
                    e.Graphics.DrawRectangle(new Pen(Color.Black), colorBounds);
                    break;
            }
            
            Brush brush;
            // Disabled plots use grey text whether or not the row is selected.
            if (plot.State == ParameterValueLog.ParameterValueLogState.Disabled)
            {
                brush = SystemBrushes.GrayText;
            }
            else
            {
                brush = ((e.State & DrawItemState.Selected) == 0) ? SystemBrushes.WindowText : SystemBrushes.HighlightText;
            }
            e.Graphics.DrawString(plot.Label.ToString(),
                e.Font,
                brush,
                colorBounds.Right + 3,
                e.Bounds.Y);
        }

        #endregion

        #region Helper Function

        /// <summary>
        /// Rebuilds the base list from scratch in collection order.
        /// </summary>
        private void ResetBaseList()
        {
            base.Items.Clear();
            foreach (Plot plot in _plotCollection)
            {
                base.Items.Add(plot);
            }
        }

        #endregion

        #region Event Handler

        private void _plotCollection_ListChanged(object sender, PlotListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    base.Items.Add(e.NewPlot);
                    // A newly added plot becomes the selected row.
                    this.SelectedItem = e.NewPlot;
                    break;
                case ListChangedType.ItemChanged:
                    // The item references are unchanged, so repainting is enough to show the new
                    // colour, label or state.
                    this.Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    /* 
                     * In most cases the SelectedIndex will be valid, however there are cases where the selected index is not valid
                     * becuase the plot being remove has been renamed.
                     */
                    if (ReferenceEquals(e.OldPlot, this.SelectedItem))
                    {
                        // A neighbouring row is selected before the plot is removed. With three
                        // rows, deleting row 0 selects row 1, which becomes row 0 afterwards, and
                        // deleting row 2 selects row 1. Deleting the only row gives index - 1 =
                        // -1, which clears the selection.
                        int index = base.Items.IndexOf(e.OldPlot);
                        
                        if (index == 0 && base.Items.Count > 1)
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.OldPlot);
                    break;
                case ListChangedType.Reset:
                    ResetBaseList();
                    break;
                // A move changes the order, so the whole list is rebuilt, the same as for a reset.
                case ListChangedType.ItemMoved:
                    ResetBaseList();
                    break;
                default:
                    break;
            }
        }
        
        #endregion

    }
}
