using System;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Stores security level and code.
    /// </summary>
    public class SecurityCredentials
    {
        /// <summary>
        /// Security level.
        /// </summary>
        public int Level;

        /// <summary>
        /// Security autherization code.
        /// </summary>
        public int AuthorizationCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityCredentials"/> class.
        /// </summary>
        public SecurityCredentials()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityCredentials"/> class.
        /// </summary>
        /// <param name="level">Security level.</param>
        /// <param name="authorizationCode">Authorization Code.</param>
        /// <exception cref="ArgumentException">The security level was less than zero.</exception>
        public SecurityCredentials(int level, int authorizationCode)
        {
            // Only these constructors check the level; the parameterless one leaves both fields at
            // 0.
            if (level < 0)
            {
                throw new ArgumentException("Security level must be greater than or equal to zero.");
            }

            Level = level;
            AuthorizationCode = authorizationCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityCredentials"/> class.
        /// </summary>
        /// <param name="level">Security level.</param>
        /// <param name="password">Encoded Password.</param>
        /// <exception cref="ArgumentException">The security level was less than zero.</exception>
        public SecurityCredentials(int level, string password)
            : this(level, ToAuthorizationCode(password))
        {
        }

        /// <summary>
        /// Hashes the password using the Java hash code method.
        /// </summary>
        /// <param name="password">The password to hash</param>
        /// <returns>A hash of the password</returns>
        private static int ToAuthorizationCode(string password)
        {
            int hash = 0;
            // An empty password yields 0; a null password throws before the level is checked.
            for (int idx = 0; idx < password.Length; idx++)
            {
                // Arithmetic wraps on overflow in the default unchecked context, matching Java's
                // String hashCode over UTF-16 chars; for example "ab" gives 97 * 31 + 98 = 3105.
                // Different passwords can yield the same code.
                hash = (31 * hash) + (int)password[idx];
            }

            return hash;
        }

        /// <summary>
        /// Checks for equality.
        /// </summary>
        /// <param name="obj">The object to check for equality</param>
        /// <returns>True if equal; False otherwise</returns>
        public override bool Equals(object obj)
        {
            // Derived instances also compare equal when level and code match.
            var other = obj as SecurityCredentials;
            if (other == null)
            {
                return false;
            }

            return ((this.Level == other.Level) && this.AuthorizationCode.Equals(other.AuthorizationCode));
        }

        /// <summary>
        /// Returns the hashcode of security credentials
        /// </summary>
        /// <returns>The hash code of the objects</returns>
        public override int GetHashCode()
        {
            // XOR keeps equal credentials hashing equally, but swapping level and code gives the
            // same hash.
            return (this.Level.GetHashCode() ^ this.AuthorizationCode.GetHashCode());
        }
    }
}
