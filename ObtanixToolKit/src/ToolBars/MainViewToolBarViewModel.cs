/*
 * Exposes toolbar state to bindings: designing mode, save availability, developer license, whether
 * a tool is open, and whether it can be designed. The values are read from services fetched from
 * the service provider on every access. The constructor subscribes to license, application state
 * and tool document events. Each event becomes PropertyChanged notifications for the properties it
 * affects, so bound controls re-read them. The provider must already supply the license, state and
 * tool document services when the constructor runs.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;

namespace Obtanix.ToolKit.ToolBars
{
    public class MainViewToolBarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Services are looked up on each property read rather than cached in fields.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainViewToolBarViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
            ToolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            ToolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
        }

        public bool Designing
        {
            get { return ApplicationStateService.Designing; }
            set
            {
                ApplicationStateService.Designing = value;
                // Raised here as well as forwarded from the service's own Designing change, so a
                // binding may be notified twice for one set.
                SignalPropertyChanged("Designing");
            }
        }

        public bool DeveloperLicenseAuthorized
        {
            get { return LicenseProvider.IsDeveloperLicenseAuthorized; }
        }

        public bool CanSaveValues
        {
            get { return ApplicationStateService.CanSaveValues; }
        }

        public bool CanDesign
        {
            get
            {
                // Designing is refused while no tool is open, or when the object registered as the
                // SID document provider is a SealedToolDocument.
                return ToolOpen && (!(SidDocumentProvider is SealedToolDocument));
            }
        }

        public bool ToolOpen
        {
            get { return ToolDocumentProvider.ToolDocument != null; }
        }

        private ILicenseProvider LicenseProvider
        {
            get { return (ILicenseProvider)_serviceProvider.GetService(typeof(ILicenseProvider)); }
        }

        private IApplicationStateService ApplicationStateService
        {
            get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); }
        }

        private IToolDocumentProvider ToolDocumentProvider
        {
            get { return (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider)); }
        }

        private ISidDocumentProvider SidDocumentProvider
        {
            get { return (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider)); }
        }

        private void LicenseAuthorizationChanged()
        {
            SignalPropertyChanged("DeveloperLicenseAuthorized");
        }

        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these property names are forwarded, and any other change is ignored.
            if (e.PropertyName.Equals("Designing"))
                SignalPropertyChanged("Designing");

            if (e.PropertyName.Equals("CanSaveValues"))
                SignalPropertyChanged("CanSaveValues");

            // CanDesign depends on ToolOpen, so both are raised together, as in the open and close
            // handlers below.
            if (e.PropertyName.Equals("ToolOpen"))
            {
                SignalPropertyChanged("ToolOpen");
                SignalPropertyChanged("CanDesign");
            }
        }

        private void ToolDocumentClosed()
        {
            SignalPropertyChanged("ToolOpen");
            SignalPropertyChanged("CanDesign");
        }

        private void ToolDocumentOpened(object obj)
        {
            SignalPropertyChanged("ToolOpen");
            SignalPropertyChanged("CanDesign");
        }

        private void SignalPropertyChanged(string property)
        {
            // Does nothing while no one is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
