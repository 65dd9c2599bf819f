using System;
using System.IO;
using Obtanix.Licensing;

namespace Obtanix.ToolKit.Licensing
{
    /// <summary>
    /// The developer licence: the licence engine's licence (LicenseBuilder) in the user data
    /// folder. It is authorized only where the engine says so.
    /// </summary>
    public class LicenseProvider : ILicenseProvider, IDisposable
    {
        private readonly ILicense _license;

        public event Action LicenseAuthorizationChanged;

        public LicenseProvider(ILicense license)
        {
            _license = license;
        }

        /// <summary>
        /// The program's licence. The engine's software identifier and key are not part of the
        /// program's code: none is given to it.
        /// </summary>
        public static LicenseProvider Create()
        {
            return new LicenseProvider(LicenseBuilder.CreateLicense(Path.Combine(ToolKitApplication.UserDataPath, ToolKitApplication.ProductName + ".lic"), new byte[0], new byte[0]));
        }

        public bool IsDeveloperLicenseAuthorized
        {
            get { return _license.IsAuthorized(); }
        }

        /// <summary>
        /// Lets the user authorize the licence through the engine; the listeners hear of it when
        /// the engine authorizes it.
        /// </summary>
        public void AuthorizeLicense()
        {
            if (_license.Authorize(null) && LicenseAuthorizationChanged != null)
            {
                LicenseAuthorizationChanged();
            }
        }

        public void Dispose()
        {
            _license.Dispose();
        }
    }
}
