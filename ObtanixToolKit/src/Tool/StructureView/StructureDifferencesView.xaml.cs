/*
 * Provides a window whose content comes from its XAML markup, and an abstract view model for one
 * named field of a structure. FieldViewModel keeps a TextValue together with a data type
 * descriptor that decides which new values are accepted. The Value setter stores a value only when
 * the descriptor can parse it; otherwise it shows an error message box and keeps the old value. In
 * both cases it raises change notifications for Value and Text, so bound controls re-read them.
 * Highlight is derived from the Background brush rather than stored.
 */
namespace Obtanix.ToolKit.Tool.StructureView {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    
    
    /// <summary>
    /// Interaction logic for StructureDifferencesView.xaml
    /// </summary>
    public partial class StructureDifferencesView : System.Windows.Window {
        
        public StructureDifferencesView() {
            // Builds the window's content from its XAML markup.
            this.InitializeComponent();
        }
    }
}
namespace Obtanix.ToolKit.Tool.StructureView {
    using System.ComponentModel;
    using System.Windows.Media;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    public abstract class FieldViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set without a check in the constructor; after that it changes only through the Value
        /// setter once CanParse succeeds.
        /// </summary>
        private TextValue _value;
        #endregion

        #region Properties

        public string Name { get; private set; }

        public virtual string Text
        {
            get { return _value.ToString(); }
            // The assigned string is not stored; the setter only raises a change for Text so
            // bindings re-read the getter.
            set
            {
                SignalPropertyChanged("Text");
            }
        }

        public TextValue Value
        {
            get { return _value; }
            set
            {
                if (DataTypeDescriptor.CanParse(value))
                {
                    _value = value;
                }
                else
                {
                    NotifyUserOfValueError(value.ToString());
                }

                // Raised even when the value is rejected, so a bound editor shows the kept value
                // again.
                SignalPropertyChanged("Value");
                SignalPropertyChanged("Text");
            }
        }

        public IDataTypeDescriptor DataTypeDescriptor { get; private set; }

        public bool Highlight
        {
            // True only while Background is the yellow brush.
            get { return Background == Brushes.Yellow; }
            set { Background = value ? Brushes.Yellow : System.Windows.SystemColors.ControlLightLightBrush; }
        }

        public System.Windows.Media.Brush Background { get; private set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Construction

        public FieldViewModel(string name, TextValue value, IDataTypeDescriptor dataType)
        {
            Name = name;
            _value = value;
            DataTypeDescriptor = dataType;

            // Starts the field with the system light background, so Highlight reads false.
            Highlight = false;
        }

        #endregion

        /// <summary>
        /// Triggers the INotifyPropertyChanged.PropertyChanged event if there is any subscribers.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void SignalPropertyChanged(string propertyName)
        {
            // Nothing is raised when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyUserOfValueError(string value)
        {
            System.Windows.MessageBox.Show("The value " + value + " is either invalid or incomplete.", 
                "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
    }
}
