namespace Obtanix.Automation
{
    /// <summary>
    /// Interface to resolve the security credentials by password type
    /// </summary>
    public interface ISecurityPasswordProvider
    {
        /// <summary>
        /// Retrieve the password type name by the byte[] seed
        /// </summary>
        string GetLogInCredentials(byte[] seed);
    }
}
