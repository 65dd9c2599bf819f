/*
 * Exposes status bar values for binding and raises PropertyChanged when they change. The
 * communications text comes from a CommunicationsStatusLabel: its network follows the App's
 * NetworkChanged event, and its TextChanged becomes a CommunicationsText notification. The two
 * configuring flags are read straight from the App, and the App's notifications for them are
 * forwarded under the same names. The write constraint is pushed in through
 * IWriteConstraintChangeService.
 */
using System.ComponentModel;

namespace Obtanix.ToolKit.StatusBars
{
    /// <summary>
    /// The status bar: how the communications go on the main window's network (the text a
    /// CommunicationsStatusLabel keeps), the write constraint of the value being edited, and
    /// whether the current communications panel shows.
    /// </summary>
    public class MainViewStatusBarViewModel : INotifyPropertyChanged, IWriteConstraintChangeService
    {
        private readonly App _app;
        private readonly CommunicationsStatusLabel _communicationsStatus = new CommunicationsStatusLabel();
        private string _writeConstraint = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainViewStatusBarViewModel(App app)
        {
            _app = app;
            _communicationsStatus.TextChanged += delegate { SignalPropertyChanged("CommunicationsText"); };
            _app.NetworkChanged += network => _communicationsStatus.Network = network;
            _app.PropertyChanged += AppPropertyChanged;
        }

        public string CommunicationsText
        {
            get { return _communicationsStatus.Text; }
        }

        public string WriteConstraint
        {
            get { return _writeConstraint; }
        }

        public bool ConfiguringCommunications
        {
            get { return _app.ConfiguringCommunications; }
            // The setter raises no notification itself. Binders hear of the change only if the App
            // raises PropertyChanged for it, which AppPropertyChanged then forwards.
            set { _app.ConfiguringCommunications = value; }
        }

        public bool CanConfigureCommunications
        {
            get { return _app.CanConfigureCommunications; }
        }

        /// <summary>
        /// Shows the text (e.g. while a wizard has the network) until
        /// RestoreCommunicationsUpdateListening.
        /// </summary>
        public void SetCommunicationsTextAndIgnoreUpdates(string text)
        {
            // While updates are ignored, the label keeps this text whatever the network reports.
            _communicationsStatus.SetTextAndIgnoreUpdates(text);
        }

        public void RestoreCommunicationsUpdateListening()
        {
            _communicationsStatus.RestoreUpdateListening();
        }

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            // Null is stored as empty, so the bound text is never null. A notification is raised
            // even when the value is unchanged.
            _writeConstraint = displayableWriteConstraint ?? string.Empty;
            SignalPropertyChanged("WriteConstraint");
        }

        private void AppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two App properties are forwarded. Their names match this class's
            // properties, so the same name can be passed on.
            if (e.PropertyName == "ConfiguringCommunications" || e.PropertyName == "CanConfigureCommunications")
            {
                SignalPropertyChanged(e.PropertyName);
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
