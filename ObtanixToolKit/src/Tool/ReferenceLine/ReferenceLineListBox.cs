/*
 * Owner-drawn list box that mirrors a ReferenceLineCollection; the collection is the source of
 * truth, and its ListChanged events keep the base item list in step. Each row draws a colored
 * square, or an error image for a parameter line whose parameter does not exist, followed by the
 * parameter's display name or the constant value. Assigning Items moves the event subscription to
 * the new collection and rebuilds the base list. Serialization writes nothing, and deserializing
 * runs the default constructor, giving an empty collection. Right-click selects the row under the
 * pointer, and entering the control selects the first row if none is selected.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Obtanix.ToolKit.Properties;
namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    /// <summary>
    /// Overrides the standard C# list box and adds reference line colors
    /// </summary>
    [Serializable]
    public class ReferenceLineListBox : System.Windows.Forms.ListBox, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Inside this class, Items means this collection, and base.Items means the ListBox's own
        /// list that is drawn and selected.
        /// </summary>
        private ReferenceLineCollection _referenceLineCollection = new ReferenceLineCollection();

        public ReferenceLineListBox()
        {
            // With owner drawing at fixed height, OnDrawItem paints every row, and all rows share
            // one height.
            DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            SelectionMode = System.Windows.Forms.SelectionMode.One;
            _referenceLineCollection.ListChanged += new ReferenceLineCollection.ReferenceLineListChangedEventHandler(_referenceLineCollection_ListChanged);
        }

        #region ISerializable Members

        /// <summary>
        /// Writes no data to the Serialization Info.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
           
        }
	
        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private ReferenceLineListBox(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context):this()
        {
        }

        #endregion

        #region Protected Methods
        protected override void Dispose(bool disposing)
        {
            // Skips unhooking when already disposed; removing a new delegate instance works
            // because delegates compare equal by target and method.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _referenceLineCollection.ListChanged -= new ReferenceLineCollection.ReferenceLineListChangedEventHandler(_referenceLineCollection_ListChanged);
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region properties

        /// <see cref="System.Windows.Forms.ListBox.DrawMode"/>
        /// <returns>
        /// The DrawMode to use when drawing items in the ListBox
        /// </returns>
        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public override System.Windows.Forms.DrawMode DrawMode
        {
            get { return base.DrawMode; }
            set { base.DrawMode = value; }
        }

        /// <see cref="System.Windows.Forms.ListBox.SelectionMode"/>
        /// <returns>
        /// The SelectionMode to use when drawing items in the ListBox
        /// </returns>
        [DefaultValue(SelectionMode.One)]
        public override System.Windows.Forms.SelectionMode SelectionMode
        {
            get { return base.SelectionMode; ; }
            set { base.SelectionMode = value; }
        }

        /// <summary>
        /// Gets or sets a reference to the ReferenceLineCollection.
        /// </summary>
        public ReferenceLineCollection Items
        {
            get { return _referenceLineCollection; }
            set
            {
                // The old collection is unhooked first, so its later changes no longer reach this
                // list box.
                _referenceLineCollection.ListChanged -= new ReferenceLineCollection.ReferenceLineListChangedEventHandler(_referenceLineCollection_ListChanged);
                _referenceLineCollection = value;
                // The base list is rebuilt from the new collection before listening to it, so
                // events only ever apply to a list already in step.
                ResetBaseList();
                _referenceLineCollection.ListChanged += new ReferenceLineCollection.ReferenceLineListChangedEventHandler(_referenceLineCollection_ListChanged);
            }
        }

        /// <summary>
        /// Gets or sets the selected item in the ReferenceLineListBox.
        /// </summary>
        new public ReferenceLine SelectedItem
        {
            // Returns null when nothing is selected or the selected item is not a ReferenceLine.
            get { return base.SelectedItem as ReferenceLine; }
            set { base.SelectedItem = value; }
        }
        #endregion

        #region protected methods
  
        /// <summary>
        /// When the Reference Line Box gets the focus, if no item is selected it selects 
        /// the first item.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Only the base list count matters here, since selection indexes refer to base.Items.
            if (SelectedIndex < 0 && base.Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint gives ListBox.NoMatches (-1) below the last row, and setting that
                // clears the selection.
                SelectedIndex = IndexFromPoint(new Point(e.X, e.Y));

            }
            base.OnMouseDown(e);
        }
        
        /// <summary>
        /// Draws the items in the list using a rectanle with the color as the background.
        /// </summary>
        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            
            // Index is -1 when there is nothing to draw; the bound check against the collection
            // also skips rows when the base list holds more items than the collection.
            if (e.Index < 0 || e.Index >= Items.Count)
            {
                return;
            }
            e.DrawBackground();
            e.DrawFocusRectangle();
            
            // draw the reference box
            Rectangle referenceBoxRectangle = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
            ReferenceLine referenceLineWithColor = Items[e.Index];
            // Selected rows use the highlight text color, so the text stays readable on the
            // selected background.
            Brush foregroundBrush = (e.State & DrawItemState.Selected) == 0 ? SystemBrushes.WindowText : SystemBrushes.HighlightText;
            if (referenceLineWithColor.Type.Equals(ReferenceLine.ReferenceLineType.Parameter)
                && referenceLineWithColor.ParameterDoesNotExist)// if the parameter does not exist then there is a place holder and show an error icon
            {
                e.Graphics.DrawImage(Resources.Error, referenceBoxRectangle);
            }
            else
            {
                // The brush and pen are created per row and disposed right after drawing.
                Brush foreground = new SolidBrush(referenceLineWithColor.ReferenceLineColor.DrawingColor);
                Pen borderPen = new Pen(Color.Black);
                e.Graphics.FillRectangle(foreground, referenceBoxRectangle);
                
                e.Graphics.DrawRectangle(borderPen, referenceBoxRectangle);
                foreground.Dispose();
                borderPen.Dispose();
            }
            // draw the item text
            string text = referenceLineWithColor.Type.Equals(ReferenceLine.ReferenceLineType.Parameter) ? referenceLineWithColor.ParameterName.DisplayName : referenceLineWithColor.ConstantValue.ToString();

            e.Graphics.DrawString(text, e.Font, foregroundBrush, referenceBoxRectangle.Right + 3, e.Bounds.Y);
        }

        #endregion

        #region private methods
        /// <summary>
        /// Resets the list to all the reference lines
        /// </summary>
        private void ResetBaseList()
        {
            base.Items.Clear();
            foreach (ReferenceLine referenceLine in _referenceLineCollection)
            {
                base.Items.Add(referenceLine);
            }
        }

        private void _referenceLineCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // A newly added line is appended and selected, so the selection follows the
                    // latest addition.
                    base.Items.Add(e.ReferenceLineItem);
                    SelectedItem = e.ReferenceLineItem;
                    break;
                case ListChangedType.ItemChanged:
                    Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    // A new selection is set before the selected item is removed: deleting the
                    // first of several selects index 1, which becomes index 0 after removal;
                    // otherwise the previous row is chosen, so deleting index 3 selects 2, and
                    // deleting the only item sets -1, clearing the selection.
                    if (e.ReferenceLineItem == SelectedItem)
                    {
                        int index = base.Items.IndexOf(e.ReferenceLineItem);
                        if (index == 0 && base.Items.Count > 1)
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.ReferenceLineItem);
                    break;
                case ListChangedType.Reset:
                    ResetBaseList();
                    break;
                // A move rebuilds the whole list instead of moving one entry.
                case ListChangedType.ItemMoved:
                    ResetBaseList();
                    break;
            }
        }
        #endregion
     }
}
