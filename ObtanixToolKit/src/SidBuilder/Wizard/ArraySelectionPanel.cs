/*
 * A wizard page that lists the array descriptors of a SID specification document and edits the
 * selected one in a property grid. Initialize fills the list from the document's ArrayDescriptors,
 * and the add and remove buttons change that dictionary and the list together. Both buttons rely
 * on Initialize having set the document first. The panel is also the property grid's site, so
 * requests made through the grid's site can reach ISidDocument and SidSpecDocument. Each selection
 * change updates the grid and the Remove button and reports to ArraySelectionEventHandler whether
 * an array is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    internal partial class ArraySelectionPanel : UserControl, ISite
    {
        #region Public methods

        public ArraySelectionPanel( ISidDocument sidDocument )
        {
            _sidDocument = sidDocument;
            InitializeComponent();
            // Making this panel the grid's site routes site service requests to the explicit
            // IServiceProvider.GetService further down.
            _itemPropertyGrid.Site = this;
            // The list is still empty at this point, so Remove starts disabled.
            SetRemoveButtonEnabled();
        }

        #endregion

        #region Delegates

        public delegate void ArraySelectionDelegate( bool arraySelected );

        #endregion

        #region Public properties

        public ArraySelectionDelegate ArraySelectionEventHandler
        {
            get { return _arraySelectionDelegate; }
            set { _arraySelectionDelegate = value; }
        }

        public SpecItemDescriptor SelectedArray
        {
            get { return ( SpecItemDescriptor )_arraysListBox.SelectedItem; }
        }

        #endregion

        #region Public methods

        public void Initialize( SidSpecDocument sidSpecDocument )
        {
            _sidSpecDocument = sidSpecDocument;

            _arraysListBox.Items.Clear();
            _itemPropertyGrid.SelectedObject = null;

            foreach ( SpecItemDescriptor arrayDescriptor in _sidSpecDocument.ArrayDescriptors.Values )
            {
                _arraysListBox.Items.Add( arrayDescriptor );
            }

            if ( _arraysListBox.Items.Count > 0 )
            {
                // Selecting the first item raises SelectedIndexChanged, which fills the grid,
                // notifies the delegate and enables Remove.
                _arraysListBox.SelectedItem = _arraysListBox.Items[ 0 ];
            }
        }

        #endregion

        #region Private methods

        private void _addButton_Click( object sender, EventArgs e )
        {
            ArrayCreationForm arrayCreationForm = new ArrayCreationForm( null, new List<MultiParamArrayElementDescriptor>(), _sidDocument, _sidSpecDocument );

            if ( arrayCreationForm.ShowDialog( this ) == DialogResult.OK )
            {
                SpecItemDescriptor arrayDescriptor = arrayCreationForm.ArrayDescriptor;

                // A name that is already in use is refused with a message, and neither the
                // dictionary nor the list changes.
                if ( _sidSpecDocument.ArrayDescriptors.Contains( arrayDescriptor.Name ) )
                {
                    MessageBox.Show( this, arrayDescriptor.Name + " already exists." );
                }
                else
                {
                    _sidSpecDocument.ArrayDescriptors.Add( arrayDescriptor.Name, arrayDescriptor );
                    // The new array is appended but not selected, so the grid keeps showing the
                    // previous selection.
                    _arraysListBox.Items.Add( arrayDescriptor );
                }
            }

            // A form shown with ShowDialog is not disposed on close, so it is disposed here after
            // its ArrayDescriptor has been read.
            arrayCreationForm.Dispose();
        }

        /// <summary>
        /// This override serves Component.GetService; requests that arrive through ISite go to the
        /// explicit interface method instead.
        /// </summary>
        protected override Object GetService( Type service )
        {
            return base.GetService( service );
        }

        private void _removeButton_Click( object sender, EventArgs e )
        {
            Remove();
        }

        private void SetRemoveButtonEnabled()
        {
            _removeButton.Enabled = _arraysListBox.SelectedItem != null;
        }

        private void Remove()
        {
            // Remove is only enabled while an item is selected, so the cast has an item to work
            // on; the dictionary entry is removed by name before the list entry.
            _sidSpecDocument.ArrayDescriptors.Remove( ( ( SpecItemDescriptor )_arraysListBox.SelectedItem ).Name );
            _arraysListBox.Items.Remove( _arraysListBox.SelectedItem );
        }

        private void _itemPropertyGrid_PropertyValueChanged( object s, PropertyValueChangedEventArgs e )
        {
            // An EscapedName that another array already uses is undone by rebuilding the name from
            // the old value and refreshing the grid; ReferenceEquals keeps the edited array from
            // matching itself.
            if ( e.ChangedItem.Label.Equals( "EscapedName" ) )
            {
                SpecItemDescriptor arrayDescriptor = ( SpecItemDescriptor )_arraysListBox.SelectedItem;

                foreach ( SpecItemDescriptor sid in _sidSpecDocument.ArrayDescriptors.Values )
                {
                    if ( !ReferenceEquals( sid, arrayDescriptor ) && sid.Name.EscapedName.Equals( e.ChangedItem.Value ) )
                    {
                        MessageBox.Show( this, "Array user name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information );
                        arrayDescriptor.Name = new ParameterName( ( string )e.OldValue );
                        _itemPropertyGrid.Refresh();
                        return;
                    }
                }
            }
        }

        private void _arraysListBox_SelectedIndexChanged( object sender, EventArgs e )
        {
            _itemPropertyGrid.SelectedObject = _arraysListBox.SelectedItem;

            if ( _arraySelectionDelegate != null )
            {
                // The delegate gets true while an array is selected and false when the selection
                // is cleared.
                _arraySelectionDelegate( _arraysListBox.SelectedItem != null );
            }

            SetRemoveButtonEnabled();
        }

        #endregion

        #region ISite Members

        IComponent ISite.Component
        {
            // The grid itself is reported as the sited component.
            get { return _itemPropertyGrid; }
        }

        bool ISite.DesignMode
        {
            get { return false; }
        }

        #endregion

        #region IServiceProvider Members

        Object IServiceProvider.GetService( Type serviceType )
        {
            Object result = null;

            if ( serviceType == typeof( ISidDocument ) )
            {
                result = _sidDocument;
            }
            else if ( serviceType == typeof( SidSpecDocument ) )
            {
                result = _sidSpecDocument;
            }

            // Any service type other than ISidDocument or SidSpecDocument gets null.
            return result;
        }

        #endregion

        #region ISite Members

        IContainer ISite.Container
        {
            get { return Container; }
        }

        string ISite.Name
        {
            get { return Name; }
            set { Name = value; }
        }

        #endregion

        private ArraySelectionDelegate _arraySelectionDelegate;
        private SidSpecDocument _sidSpecDocument;
        private ISidDocument _sidDocument;
    }
}
