/*
 * Shows the bars of a BarCollection as an owner-drawn, single-selection list. The base ListBox
 * item list is kept as a mirror of the collection. The Items setter and the move methods rebuild
 * that mirror, and the ListChanged handler patches it for additions, edits and deletions.
 * OnDrawItem reads each bar through Items and paints its label, with an error icon in front when
 * the bar's parameter does not exist.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    [Serializable]
    public class BarListBox : ListBox, ISerializable
    {
        private BarCollection _barCollection = new BarCollection();

        public BarListBox()
        {
            // Owner drawing is what routes painting to OnDrawItem. The DefaultValue attributes on
            // the overridden properties below match these two values, so the designer treats them
            // as defaults.
            DrawMode = DrawMode.OwnerDrawFixed;
            SelectionMode = SelectionMode.One;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Chains to the default constructor so a deserialized box gets the same draw and selection
        /// modes; no stored state is read.
        /// </summary>
        private BarListBox(SerializationInfo info, StreamingContext context)
            : this()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _barCollection.ListChanged -= _barCollection_ListChanged;
                }
            }
            base.Dispose(disposing);
        }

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

        public BarCollection Items
        {
            get { return _barCollection; }
            set
            {
                // The old collection loses this handler before being replaced. The display is
                // rebuilt from the new collection before listening starts, so later change events
                // are applied to a list that already matches.
                _barCollection.ListChanged -= _barCollection_ListChanged;
                _barCollection = value;
                ResetBaseList();
                _barCollection.ListChanged += _barCollection_ListChanged;
            }
        }

        public Bar SelectedItem
        {
            // Gives a typed view of the base selection; a selected object that isn't a Bar reads
            // as null.
            get { return base.SelectedItem as Bar; }
            set { base.SelectedItem = value; }
        }

        public void MoveSelectedItemUp()
        {
            int selectedIndex = _barCollection.IndexOf(SelectedItem);
            // Nothing happens when nothing is selected (IndexOf gives -1) or the top item is
            // selected. Example: selected index 2 is removed, reinserted at 1, the display is
            // rebuilt and index 1 is selected.
            if (selectedIndex > 0)
            {
                Bar item = _barCollection[selectedIndex];
                _barCollection.RemoveAt(selectedIndex);
                _barCollection.Insert(selectedIndex - 1, item);
                ResetBaseList();
                SelectedIndex = selectedIndex - 1;
            }
        }

        public void MoveSelectedItemDown()
        {
            int selectedIndex = _barCollection.IndexOf(SelectedItem);
            // The last item, at Count - 1, cannot move down; with three bars, index 1 moves to 2
            // and index 2 stays.
            if (selectedIndex >= 0 && selectedIndex < _barCollection.Count - 1)
            {
                Bar item = _barCollection[selectedIndex];
                _barCollection.RemoveAt(selectedIndex);
                _barCollection.Insert(selectedIndex + 1, item);
                ResetBaseList();
                SelectedIndex = selectedIndex + 1;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if ((SelectedIndex < 0) && (base.Items.Count > 0))
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click selects the item under the pointer before base handling; on empty
                // space IndexFromPoint returns ListBox.NoMatches (-1), which clears the selection.
                SelectedIndex = IndexFromPoint(new Point(e.X, e.Y));
            }
            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            // Indexes outside Items, such as the -1 drawn for an empty box, are skipped.
            if ((e.Index < 0) || (e.Index >= Items.Count))
            {
                return;
            }
            e.DrawBackground();
            e.DrawFocusRectangle();
            Bar bar = Items[e.Index];
            Brush foreBrush = ((e.State & DrawItemState.Selected) == DrawItemState.None)
                                  ? SystemBrushes.WindowText
                                  : SystemBrushes.HighlightText;
            if (bar.ParameterDoesNotExist)
            {
                // The icon is a square inset 1 pixel, with a side equal to the row height less 3.
                // With a 16-pixel row it is 13 by 13 at X+1, and the label starts 3 pixels after
                // it at X+17.
                var errorRectangle = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
                e.Graphics.DrawImage(Resources.Error, errorRectangle);
                e.Graphics.DrawString(bar.Label.ToString(), e.Font, foreBrush, errorRectangle.Right + 3, e.Bounds.Y);
            }
            else
            {
                e.Graphics.DrawString(bar.Label.ToString(), e.Font, foreBrush, e.Bounds.X, e.Bounds.Y);
            }
        }

        private void ResetBaseList()
        {
            base.Items.Clear();
            foreach (Bar bar in _barCollection)
            {
                base.Items.Add(bar);
            }
        }

        private void _barCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // An added bar is appended to the end of the display and becomes the
                    // selection.
                    base.Items.Add(e.BarItem);
                    SelectedItem = e.BarItem;
                    break;
                case ListChangedType.ItemChanged:
                    Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    // The selection moves to a neighbour before removal. Deleting the selected
                    // first entry selects index 1, which becomes index 0 once the entry is
                    // removed. Deleting selected index 3 selects 2, and deleting the only entry
                    // sets -1, which clears the selection.
                    if (e.BarItem == SelectedItem)
                    {
                        int index = base.Items.IndexOf(e.BarItem);
                        if ((index == 0) && (base.Items.Count > 1))
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.BarItem);
                    break;
                case ListChangedType.Reset:
                    ResetBaseList();
                    break;
                case ListChangedType.ItemMoved:
                    ResetBaseList();
                    break;
            }
        }
    }
}
