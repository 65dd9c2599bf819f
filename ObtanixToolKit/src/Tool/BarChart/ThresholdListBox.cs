/*
 * A WinForms list box that shows the thresholds of a ThresholdCollection, keeping them copied into
 * the base ListBox item list and owner-drawing each row as a small color swatch, or an error icon,
 * followed by the threshold's label. The constructor subscribes to the collection's ListChanged
 * event. The handler keeps base.Items in step with the collection: it appends and selects added
 * items, moves the selection before removing deleted ones, repaints on changes, and rebuilds the
 * list on resets and moves. Assigning Items detaches from the old collection, rebuilds the list,
 * then attaches to the new collection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    [Serializable]
    public class ThresholdListBox : ListBox, ISerializable
    {
        #region Construction

        public ThresholdListBox()
            : base()
        {
            // Owner drawing is needed for OnDrawItem to paint each row, and the DefaultValue
            // attributes on the overrides below match these constructor settings.
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.SelectionMode = System.Windows.Forms.SelectionMode.One;
            _thresholdCollection.ListChanged += new ThresholdCollection.ThresholdListChangedEventHandler(_thresholdCollection_ListChanged);
        }

        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {

        }

        #endregion

        #region Serialization Construction
        
        private ThresholdListBox(SerializationInfo info, StreamingContext context)
            : this()
        {

        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Removing with a new delegate instance still detaches the handler, because
                    // delegate removal matches on target and method.
                    _thresholdCollection.ListChanged -= new ThresholdCollection.ThresholdListChangedEventHandler(_thresholdCollection_ListChanged);
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Control Overrides

        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public override DrawMode DrawMode
        {
            get { return base.DrawMode; }
            set { base.DrawMode = value; }
        }

        [DefaultValue(SelectionMode.One)]
        public override SelectionMode SelectionMode
        {
            get { return base.SelectionMode; }
            set { base.SelectionMode = value; }
        }

        #endregion

        #region Properties

        private ThresholdCollection _thresholdCollection = new ThresholdCollection();

        public ThresholdCollection Items
        {
            get { return _thresholdCollection; }
            set
            {
                // The old collection is detached first so its later changes no longer reach this
                // control, and the list is rebuilt before listening to the new one; a null value
                // makes the foreach in ResetBaseList throw.
                _thresholdCollection.ListChanged -= new ThresholdCollection.ThresholdListChangedEventHandler(_thresholdCollection_ListChanged);
                _thresholdCollection = value;
                ResetBaseList();
                _thresholdCollection.ListChanged += new ThresholdCollection.ThresholdListChangedEventHandler(_thresholdCollection_ListChanged);
            }
        }

        public Threshold SelectedItem
        {
            // Null when nothing is selected or the selected object is not a Threshold.
            get { return base.SelectedItem as Threshold; }
            set { base.SelectedItem = value; }
        }

        #endregion

        #region Overrides

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Entering with no selection selects the first row, and an empty list stays
            // unselected.
            if (this.SelectedIndex < 0 &&
                base.Items.Count > 0)
            {
                this.SelectedIndex = 0;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click selects the row under the pointer before base handling runs;
                // outside any row IndexFromPoint returns -1, which clears the selection.
                this.SelectedIndex = this.IndexFromPoint(new Point(e.X, e.Y));
            }
            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            
            // Only draw valid items
            if (e.Index < 0 ||
                e.Index >= this.Items.Count)
            {
                return;
            }

            e.DrawBackground();
            e.DrawFocusRectangle();
           
            // The swatch is square with side Bounds.Height minus 3, inset one pixel; for a
            // 16-pixel row it is 13 by 13 at X+1, so Right is X+14 and the label starts at X+17.
            Rectangle rectangle = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);

            Threshold threshold = this.Items[e.Index];

            // Selected rows get the highlight text brush to contrast with the highlight background
            // drawn by DrawBackground.
            Brush textBrush = ((e.State & DrawItemState.Selected) == 0) ? SystemBrushes.WindowText : SystemBrushes.HighlightText;

            if (threshold.ParameterDoesNotExist)
            {
                e.Graphics.DrawImage(Obtanix.ToolKit.Properties.Resources.Error, rectangle);
            }
            else
            {
                Brush foreBrush = new SolidBrush(threshold.AboveColor.DrawingColor);
                Pen borderPen = new Pen(System.Drawing.Color.Black);

                e.Graphics.FillRectangle(foreBrush, rectangle);
                e.Graphics.DrawRectangle(borderPen, rectangle);

                // The brush and pen created for this row are disposed after each draw; the system
                // brushes are not.
                foreBrush.Dispose();
                borderPen.Dispose();
            }

            e.Graphics.DrawString(threshold.Label.ToString(), e.Font, textBrush, rectangle.Right + 3, e.Bounds.Y);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds base.Items in collection order, which also covers moved items, since the move
        /// case passes no indexes.
        /// </summary>
        private void ResetBaseList()
        {
            base.Items.Clear();
            foreach (Threshold threshold in _thresholdCollection)
            {
                base.Items.Add(threshold);
            }
        }
        

        #endregion

        #region Events

        private void _thresholdCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    base.Items.Add(e.ThresholdItem);
                    // Always select the new item.
                    this.SelectedItem = e.ThresholdItem;
                    break;
                case ListChangedType.ItemDeleted:
                    // The selection moves before removal: deleting the first of several rows
                    // selects index 1, which becomes 0 once it is removed, and any other row
                    // selects the row above, so deleting selected row 3 selects row 2; deleting
                    // the only row sets -1, leaving no selection.
                    if (e.ThresholdItem == this.SelectedItem)
                    {
                        int index = base.Items.IndexOf(e.ThresholdItem);
                        if (index == 0 && base.Items.Count > 1)
                        {
                            this.SelectedIndex = 1;
                        }
                        else
                        {
                            this.SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.ThresholdItem);
                    break;
                // Only a repaint is needed, because the base list holds the same Threshold object
                // and drawing reads its current values.
                case ListChangedType.ItemChanged:
                    this.Invalidate();
                    break;
                case ListChangedType.Reset:
                    this.ResetBaseList();
                    break;
                case ListChangedType.ItemMoved:
                    this.ResetBaseList();
                    break;
            }
        }

        #endregion
    }
}
