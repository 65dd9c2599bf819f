namespace Obtanix.DataAccess
{
    /// <summary>
    /// A password for a security level, as a script gives it for a password-level device.
    /// </summary>
    public class SecurityCredentials
    {
        public SecurityCredentials(int level, string password)
        {
            Level = level;
            Password = password;
        }

        public int Level { get; private set; }

        public string Password { get; private set; }

        public override string ToString()
        {
            // The password is masked; only whether one is set is shown.
            return string.Format("level={0}; password={1}", Level, string.IsNullOrEmpty(Password) ? string.Empty : "*");
        }
    }
}
