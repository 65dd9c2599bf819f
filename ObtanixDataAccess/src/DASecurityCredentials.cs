/*
 * Carries a password and an observed security level between DASecurity and its callers; the
 * password defaults to "0", and equality and hashing use only the password.
 */
namespace Obtanix.DataAccess
{
    public class DASecurityCredentials
    {
        public string Password = "0";
        public string Level;

        public DASecurityCredentials()
        {
        }

        public DASecurityCredentials(string password)
        {
            Password = password;
        }

        public override bool Equals(object obj)
        {
            DASecurityCredentials other = obj as DASecurityCredentials;
            if (other == null)
            {
                return false;
            }

            return string.Equals(Password, other.Password);
        }

        public override int GetHashCode()
        {
            return Password.GetHashCode();
        }

        public override string ToString()
        {
            // Shows only whether a password is set, as "password=*" or "password=", never the
            // password itself.
            return string.Format(@"password={0}", string.IsNullOrEmpty(Password) ? string.Empty : "*");
        }
    }
}
