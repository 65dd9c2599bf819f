/*
 * Shows a tool's name, version and description in three labels and reports each change through its
 * own event. Each setter stores the LocalizedString, rewrites the matching label from its ToString
 * text, then raises the event. Handlers therefore see the label already updated.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    [Designer( typeof( ToolPropertiesPanelDesigner ) )]
    public partial class ToolPropertiesPanel : UserControl
    {
        private LocalizedString _toolName;
        private LocalizedString _version;
        private LocalizedString _description;

        public ToolPropertiesPanel()
        {
            InitializeComponent();
        }

        public event EventHandler ToolNameChanged;
        public event EventHandler DescriptionChanged;
        public event EventHandler VersionChanged;

        [Category( "Appearance" )]
        public LocalizedString ToolName
        {
            get
            {
                return _toolName;
            }

            set
            {
                _toolName = value;
                _nameLabel.Text = _toolName.ToString();
                // The event is raised with fresh, empty EventArgs on every assignment, even when
                // the new value equals the old one; the other two setters do the same.
                if( ToolNameChanged != null )
                {
                    ToolNameChanged( this, new EventArgs() );
                }
            }
        }

        [Category( "Appearance" )]
        public LocalizedString Version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
                // An empty version text clears the label rather than showing a bare prefix.
                // Otherwise a version of 1.2 displays as "Version 1.2".
                if( string.IsNullOrEmpty( _version.ToString() ) )
                {
                    _versionLabel.Text = string.Empty;
                }
                else
                {
                    _versionLabel.Text = "Version " + _version;
                }
                if (VersionChanged != null)
                {
                    VersionChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The multiline editor lets the description be entered over several lines in the property
        /// grid.
        /// </summary>
        [System.ComponentModel.Editor( typeof( System.ComponentModel.Design.MultilineStringEditor ),
            typeof( System.Drawing.Design.UITypeEditor ) )]
        [Category( "Appearance" )]
        public LocalizedString Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                _descriptionLabel.Text = _description.ToString();
                if( DescriptionChanged != null )
                {
                    DescriptionChanged( this, new EventArgs() );
                }
            }
        }
    }
}
