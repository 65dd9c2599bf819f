namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// An account name and its password, handed to a session that asks for credentials
    /// (ISession.CredentialsRequested).
    /// </summary>
    public class AccountBasedSecurityCredentials
    {
        public AccountBasedSecurityCredentials(string accountName, string password)
        {
            AccountName = accountName;
            Password = password;
        }

        public string AccountName { get; private set; }

        public string Password { get; private set; }

        public override string ToString()
        {
            return string.Format("account={0}; password={1}", AccountName, string.IsNullOrEmpty(Password) ? string.Empty : "*");
        }
    }
}
