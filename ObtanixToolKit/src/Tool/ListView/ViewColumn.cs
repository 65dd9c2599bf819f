using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// A list view column that also acts as the comparer for sorting its own values.
    /// </summary>
    [Serializable]
    public abstract class ViewColumn : ColumnHeader, IComparer
    {
        private LocalizedString _localizedText = new LocalizedString( string.Empty );

        private bool _visible = true;

        // The descriptor the describes the shared enumeration (SID) data type  for this column.
        private readonly IEventAttributeDescriptor _attributeDescriptor;

        // The column name as defined in the service interface
        private readonly string _name;

        private bool _suspendWidthChangedEvent;

        // The object that helps us locate the value for this colum in the event status structure.
        private readonly IValueExtractor _valueExtractor;

        /// <summary>
        /// A width of -2 makes the list view size the column to fit its header text.
        /// </summary>
        private const int AutoSizeToHeader = -2;

        /// <summary>
        /// The header text starts as the column name; the name itself never changes afterwards.
        /// </summary>
        protected ViewColumn( string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor )
        {
            _name = columnName;
            HeaderText = new LocalizedString( columnName );

            _attributeDescriptor = descriptor;
            _valueExtractor = valueExtractor;

            //we set width to autosize header. 
            Width = AutoSizeToHeader;

            //by default we use left aligned text - this may be changed by derived classes 
            TextAlign = HorizontalAlignment.Left;
        }

        /// <summary>
        /// The chained constructor sets left alignment first; this body then replaces it with the
        /// caller's value.
        /// </summary>
        protected ViewColumn( string columnName, HorizontalAlignment textAlignment, IEventAttributeDescriptor descriptor,
            IValueExtractor valueExtractor )
            : this( columnName, descriptor, valueExtractor )
        {
            //... then use caller specified value for horizontal text alignment
            TextAlign = textAlignment;
        }

        /// <summary>
        /// Gets the event attribute descriptor that describes the SID object that contains this column's data.
        /// </summary>
        /// <value>The descriptor.</value>
        [Browsable( false )]
        public IEventAttributeDescriptor Descriptor
        {
            get
            {
                return _attributeDescriptor;
            }
        }

        #region -- Override Properties --

        /// <summary>
        /// We are overriding DisplayIndex to hide it from the UI 
        /// It is not meant to be exposed to the AlarmLog user. We track it
        /// independently of the framework because we need 
        /// to support ordering/movement of columns w/o the aid of the Listview).
        /// </summary>
        [Browsable( false )]
        public new int DisplayIndex
        {
            get
            {
                return base.DisplayIndex;
            }
            set
            {
                // These re-declared members only add [Browsable(false)] so the property grid hides
                // them; values still pass through to ColumnHeader.
                base.DisplayIndex = value;
            }
        }

        [Browsable( false )]
        public new int ImageIndex
        {
            get
            {
                return base.ImageIndex;
            }
            set
            {
                base.ImageIndex = value;
            }
        }

        [Browsable( false )]
        public new string ImageKey
        {
            get
            {
                return base.ImageKey;
            }
            set
            {
                base.ImageKey = value;
            }
        }

        [Browsable( false )]
        public new object Tag
        {
            get
            {
                return base.Tag;
            }
            set
            {
                base.Tag = value;
            }
        }

        [Browsable( false )]
        public new HorizontalAlignment TextAlign
        {
            get
            {
                return base.TextAlign;
            }
            set
            {
                base.TextAlign = value;
            }
        }

        [Browsable( false )]
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        #endregion

        [DisplayName( "Heading" )]
        [Description( "The text of the column header." )]
        [Category( "Appearance" )]
        public LocalizedString HeaderText
        {
            get
            {
                return _localizedText;
            }
            set
            {
                // The plain Text is set from the localized value so the column header shows the
                // same string.
                Text = value.ToString();
                _localizedText = value;

                //notify subscribers of this change

                if ( _headerTextChanged != null )
                {
                    _headerTextChanged( this, EventArgs.Empty );
                }
            }
        }

        #region -- Additional Properties --

        [DefaultValue( "" )]
        [Description( "The name of the column as defined by the service interface." )]
        [ReadOnly( true )]
        [Category( "Data" )]
        public string ColumnName
        {
            get
            {
                return _name;
            }
            // The setter is empty so a property grid assignment has no effect; the name comes only
            // from the constructor.
            set
            {
            }
        }

        [Category( "Layout" )]
        [Description( "The width of the column in pixels." )]
        [DefaultValue( 100 )]
        public new int Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                // Base width is always applied; only the WidthChanged notification is held back
                // while suspended.
                base.Width = value;

                if ( _widthChanged != null && !_suspendWidthChangedEvent )
                {
                    _widthChanged( this, EventArgs.Empty );
                }
            }
        }

        [Description( "Indicates whether the column is visible." )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // Only the flag and the event change here; the column itself stays in the list
                // view.
                _visible = value;

                if ( _visibleChanged != null )
                {
                    _visibleChanged( this, EventArgs.Empty );
                }
            }
        }

        #endregion

        /// <summary>
        /// Lets internal code change Width without raising WidthChanged, e.g. while it lays columns
        /// out itself.
        /// </summary>
        internal void SuspendWidthChangedEvent( bool suspend )
        {
            _suspendWidthChangedEvent = suspend;
        }

        public override string ToString()
        {
            return HeaderText.ToString();
        }

        /// <summary>
        /// Extracts the value represented by this column from the provided event status.
        /// </summary>
        /// <param name="param">The event status data received from the AL service.</param>
        /// <param name="eventStatusStructure">The structure definition.</param>
        /// <returns>null or this column's value from the event status parameter</returns>
        public virtual TextValue ExtractValue( IEventStatusParameter param, IStructure eventStatusStructure )
        {
            // A descriptor without a name yields no value, and the extractor is not called.
            if ( _attributeDescriptor.Name == null )
            {
                return null;
            }

            return _valueExtractor.ExtractValue( param, eventStatusStructure, _attributeDescriptor );
        }

        /// <summary>
        /// Empty by default, so derived columns only override it when they need to react.
        /// </summary>
        public virtual void DescriptorChanged( EventStatusDescriptor descriptor )
        {
        }

        #region --- Public Events ---

        private EventHandler _headerTextChanged;

        public event EventHandler HeaderTextChanged
        {
            add
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    // Same compare-and-swap pattern as the other two events below.
                    original = _headerTextChanged;
                    updated = (EventHandler)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _headerTextChanged, updated, original ) != original );
            }
            remove
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    original = _headerTextChanged;
                    updated = (EventHandler)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _headerTextChanged, updated, original ) != original );
            }
        }

        private EventHandler _widthChanged;

        public event EventHandler WidthChanged
        {
            add
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    original = _widthChanged;
                    updated = (EventHandler)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _widthChanged, updated, original ) != original );
            }
            remove
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    original = _widthChanged;
                    updated = (EventHandler)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _widthChanged, updated, original ) != original );
            }
        }

        private EventHandler _visibleChanged;

        public event EventHandler VisibleChanged
        {
            add
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    original = _visibleChanged;
                    updated = (EventHandler)Delegate.Combine( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _visibleChanged, updated, original ) != original );
            }
            remove
            {
                EventHandler original;
                EventHandler updated;
                do
                {
                    original = _visibleChanged;
                    updated = (EventHandler)Delegate.Remove( original, value );
                } while ( System.Threading.Interlocked.CompareExchange( ref _visibleChanged, updated, original ) != original );
            }
        }

        #endregion

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, 
        /// equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>How the expression x compares with y.</returns>
        public abstract int Compare( object x, object y );
    }
}
