using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Save Values: has a device of the network save its values to its non-volatile memory. With
    /// more than one device able to, the user chooses one; a window shows how the save goes.
    /// Before the connection is given up (disconnect, settings actions), the user is asked whether
    /// to save values that changed. CanSaveValues follows the network's devices.
    /// </summary>
    public class SaveValuesViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly INetwork _network;
        private readonly BindingCache _bindingCache;
        private readonly DependencyObject _owner;
        private readonly IUserInteraction _userInteraction;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly List<Device> _devices = new List<Device>();
        private bool _canSaveValues;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The owner is the window the dialogs belong to (the main window).
        /// </summary>
        public SaveValuesViewModel(INetwork network, BindingCache bindingCache, DependencyObject owner, IUserInteraction userInteraction, ISynchronizeInvoke synchronizingObject)
        {
            _network = network;
            _bindingCache = bindingCache;
            _owner = owner;
            _userInteraction = userInteraction;
            _synchronizingObject = synchronizingObject;
            _network.DeviceCreated += DeviceCreated;
            foreach (Device device in _network.Devices)
            {
                DeviceCreated(device);
            }
        }

        public bool CanSaveValues
        {
            get { return _canSaveValues; }
        }

        /// <summary>
        /// The documents of the connected devices bound to the tool that can save their values.
        /// </summary>
        public IParameterDocument[] SaveableDocuments
        {
            get
            {
                return _devices.Where(device => device.ParameterDocument != null && device.Session.IsConnected
                                                && device.ParameterDocument.SupportsSaveValues && IsBound(device))
                               .Select(device => device.ParameterDocument).ToArray();
            }
        }

        private bool IsBound(Device device)
        {
            return _bindingCache == null || device.IsBound || !string.IsNullOrEmpty(_bindingCache.GetDesignedDeviceName(device.Session));
        }

        public void SaveValues()
        {
            IParameterDocument[] documents = SaveableDocuments;
            if (documents.Length == 0)
            {
                return;
            }
            IParameterDocument document = documents.Length == 1 ? documents[0] : SelectDevice(documents);
            if (document != null)
            {
                SaveValues(document, _synchronizingObject, _owner);
            }
        }

        /// <summary>
        /// Saves the values of one device, showing how it goes until the user closes the window.
        /// </summary>
        public static void SaveValues(IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject, DependencyObject owner)
        {
            SaveValuesStatusViewModel status = new SaveValuesStatusViewModel(parameterDocument, synchronizingObject);
            SaveValuesStatusView view = new SaveValuesStatusView();
            view.DataContext = status;
            view.Owner = owner as Window;
            view.ShowDialog();
        }

        /// <summary>
        /// Asks whether values that changed on the devices are to be saved first; false when the
        /// user cancels what was about to happen.
        /// </summary>
        public bool PromptToSaveValuesAndContinue()
        {
            IParameterDocument[] changed = SaveableDocuments.Where(document => document.HasChanged).ToArray();
            if (changed.Length == 0)
            {
                return true;
            }
            MessageBoxResult answer = MessageBox.Show(_owner as Window,
                "Values have changed on the device. Do you want to save them to the device's non-volatile memory?",
                System.Windows.Forms.Application.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel)
            {
                return false;
            }
            if (answer == MessageBoxResult.Yes)
            {
                foreach (IParameterDocument document in changed)
                {
                    SaveValues(document, _synchronizingObject, _owner);
                }
            }
            return true;
        }

        private IParameterDocument SelectDevice(IParameterDocument[] documents)
        {
            SaveValuesDeviceSelectionViewModel selection = new SaveValuesDeviceSelectionViewModel(documents);
            SaveValuesDeviceSelectionView view = new SaveValuesDeviceSelectionView();
            view.DataContext = selection;
            view.Owner = _owner as Window;
            bool? chosen = view.ShowDialog();
            return chosen == true && selection.SelectedDevice != null ? selection.SelectedDevice.ParameterDocument : null;
        }

        private void DeviceCreated(Device device)
        {
            _devices.Add(device);
            device.ParameterDocumentAvailable += DocumentChanged;
            device.ParameterDocumentUnavailable += DocumentChanged;
            device.Disposed += DeviceDisposed;
            UpdateCanSaveValues();
        }

        private void DeviceDisposed(Device device)
        {
            device.ParameterDocumentAvailable -= DocumentChanged;
            device.ParameterDocumentUnavailable -= DocumentChanged;
            device.Disposed -= DeviceDisposed;
            _devices.Remove(device);
            UpdateCanSaveValues();
        }

        private void DocumentChanged(IParameterDocument document)
        {
            UpdateCanSaveValues();
        }

        private void UpdateCanSaveValues()
        {
            bool canSaveValues = SaveableDocuments.Length > 0;
            if (canSaveValues != _canSaveValues)
            {
                _canSaveValues = canSaveValues;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanSaveValues"));
            }
        }

        public void Dispose()
        {
            _network.DeviceCreated -= DeviceCreated;
            foreach (Device device in _devices.ToArray())
            {
                DeviceDisposed(device);
            }
        }
    }
}
