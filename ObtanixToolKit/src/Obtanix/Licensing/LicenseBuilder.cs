namespace Obtanix.Licensing
{
    /// <summary>
    /// This is a helper class to create the Obtanix license.
    /// </summary>
    public static class LicenseBuilder
    {
        #region Licence creation

        /// <summary>
        /// This method allows callers to create a valid Obtanix license.
        /// </summary>
        /// <param name="licenseFilename">The fully qualified path to the license</param>
        /// <param name="softwareId">The software identifier</param>
        /// <param name="encryptionKey">The license encryption key</param>
        public static ILicense CreateLicense(
            string licenseFilename, 
            byte[] softwareId, 
            byte[] encryptionKey)
        {
            // All arguments pass to EvretiaLicense unchanged. This helper adds no checks of its
            // own.
            return new EvretiaLicense(licenseFilename, softwareId, encryptionKey);
        }

        #endregion
    }
}
