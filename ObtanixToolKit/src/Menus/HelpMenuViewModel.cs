using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// The Help menu: the program's and the tool's help files, the diagnostics log, authorizing the
    /// developer licence, and the About box, which tells the version and, for a preliminary build,
    /// when it expires. A build is preliminary when it is made with an expiry date (the assembly
    /// metadata PreliminaryExpiration, yyyy-MM-dd); from that day on it does not run.
    /// </summary>
    public class HelpMenuViewModel
    {
        private const string PreliminaryExpirationKey = "PreliminaryExpiration";

        private readonly Window _owner;
        private readonly IUserInteraction _userInteraction;
        private readonly App _app;

        public HelpMenuViewModel(Window owner, IUserInteraction userInteraction, App app)
        {
            _owner = owner;
            _userInteraction = userInteraction;
            _app = app;
        }

        public string ProductName
        {
            get { return "Obtanix " + ToolKitApplication.ProductName; }
        }

        public string Version
        {
            get { return typeof(HelpMenuViewModel).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// "Preliminary version: expires on ..." for a preliminary build; empty otherwise.
        /// </summary>
        public string PreliminaryText
        {
            get
            {
                DateTime? expiration = PreliminaryExpiration;
                return expiration.HasValue ? "Preliminary version: expires on " + expiration.Value.ToLongDateString() + "." : string.Empty;
            }
        }

        /// <summary>
        /// True from the expiry date of a preliminary build on.
        /// </summary>
        public bool IsPreliminaryExpired()
        {
            DateTime? expiration = PreliminaryExpiration;
            return expiration.HasValue && DateTime.Today >= expiration.Value;
        }

        public void ShowAbout()
        {
            new AboutView { Owner = _owner, DataContext = this }.ShowDialog();
        }

        public void ShowHelp()
        {
            ShowHelpFile(_app.ApplicationHelpFileName);
        }

        public bool CanShowToolHelp()
        {
            return _app.IsToolHelpAvailable;
        }

        public void ShowToolHelp()
        {
            ShowHelpFile(_app.ToolHelpFilePath);
        }

        public void ShowDiagnosticsLog()
        {
            new DiagnosticsView { Owner = _owner, DataContext = new DiagnosticsViewModel() }.ShowDialog();
        }

        public bool CanAuthorizeLicense()
        {
            return !_app.LicenseProvider.IsDeveloperLicenseAuthorized;
        }

        public void AuthorizeLicense()
        {
            _app.LicenseProvider.AuthorizeLicense();
        }

        private DateTime? PreliminaryExpiration
        {
            get
            {
                AssemblyMetadataAttribute metadata = typeof(HelpMenuViewModel).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .FirstOrDefault(attribute => attribute.Key == PreliminaryExpirationKey);
                if (metadata == null)
                {
                    return null;
                }
                return DateTime.ParseExact(metadata.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        private void ShowHelpFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                _userInteraction.InformUser(null, "The help file " + fileName + " was not found.");
                return;
            }
            System.Windows.Forms.Help.ShowHelp(null, fileName);
        }
    }
}
