// Stand-in for the licence engine that Obtanix.Licensing.LicenseBuilder names, which is outside code:
// not product code. It grants nothing: no licence is authorized, none can be authorized, no option is
// available and none can be transferred. It is compiled into the ToolKit (ToolKit.csproj links it).
using System;
using System.Windows.Forms;

namespace Obtanix.Licensing
{
    /// <summary>
    /// A licence of the licence engine, read from its file with the software's identifier and key;
    /// here always refused.
    /// </summary>
    public class EvretiaLicense : ILicense
    {
        private readonly string _licenseFilename;

        public EvretiaLicense(string licenseFilename, byte[] softwareId, byte[] encryptionKey)
        {
            _licenseFilename = licenseFilename;
        }

        public bool IsAuthorized()
        {
            return false;
        }

        public bool Authorize(IWin32Window owner)
        {
            return false;
        }

        public bool IsOptionAvailable(int optionNumber)
        {
            return false;
        }

        public void TransferLicIn(string directoryName)
        {
            throw Refused();
        }

        public void TransferLicOut(string directoryName)
        {
            throw Refused();
        }

        public void RegisterLicTransfer(string directoryName)
        {
            throw Refused();
        }

        public void Dispose()
        {
        }

        private Exception Refused()
        {
            return new InvalidOperationException("The licence " + _licenseFilename + " cannot be transferred: there is no licence engine.");
        }
    }
}
