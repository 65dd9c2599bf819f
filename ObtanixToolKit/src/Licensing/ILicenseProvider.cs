/*
 * License contract: a read-only authorization flag, an authorize call and a change event.
 */
using System;

namespace Obtanix.ToolKit.Licensing
{
    public interface ILicenseProvider
    {
        event Action LicenseAuthorizationChanged;

        bool IsDeveloperLicenseAuthorized { get; }

        void AuthorizeLicense();
    }
}
