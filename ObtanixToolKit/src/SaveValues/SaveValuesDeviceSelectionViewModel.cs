/*
 * Builds the list of devices that values can be saved for and tracks which one is chosen. The
 * constructor wraps each parameter document in a DeviceData row, keeping input order, and
 * preselects the first row. SelectedDevice is stored in a dependency property so that a bound view
 * can read and change the choice.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Obtanix.ToolKit.SaveValues
{
    internal class SaveValuesDeviceSelectionViewModel : DependencyObject
    {
        public SaveValuesDeviceSelectionViewModel(Obtanix.DataAccess.IParameterDocument[] parameterDocuments)
        {
            Devices = new ObservableCollection<DeviceData>();
            foreach (var parameterDocument in parameterDocuments)
            {
                Devices.Add(new DeviceData(parameterDocument));
            }
            // An empty parameterDocuments array makes Devices[0] throw
            // ArgumentOutOfRangeException, so callers must pass at least one document.
            SelectedDevice = Devices[0];
        }

        public ObservableCollection<DeviceData> Devices { get; set; }
        public DeviceData SelectedDevice
        {
            get { return (DeviceData)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedDevice.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedDeviceProperty =
            DependencyProperty.Register("SelectedDevice", typeof(DeviceData), typeof(SaveValuesDeviceSelectionViewModel), new UIPropertyMetadata(null));

        internal class DeviceData
        {
            public DeviceData(Obtanix.DataAccess.IParameterDocument parameterDocument)
            {
                this.ParameterDocument = parameterDocument;
            }
            /// <summary>
            /// These text properties read from the wrapped document on every get and cache nothing,
            /// so they show the document's current session and application values.
            /// </summary>
            public String NetworkDevice { get { return ParameterDocument.Session.DeviceNetworkId.ToString(); } }
            public String ToolDevice { get { return ParameterDocument.DesignedDeviceApplication.Name.ToString(); } }
            public String ApplicationId { get { return ParameterDocument.Session.ApplicationId.ToString(); } }
            public Obtanix.DataAccess.IParameterDocument ParameterDocument { get; private set; }
        }
    }
}
