/*
 * Holds a security level's number and name, both set once by the constructor and read-only to
 * other code.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A named security level: &lt;Level Number="2" Name="Service"/&gt;.
    /// </summary>
    [Serializable]
    public class SecurityLevelDescriptor
    {
        public SecurityLevelDescriptor(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public int Number { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// For number 2 and name "Service" this gives "Service (Level 2)".
        /// </summary>
        public override string ToString() => string.Format("{0} (Level {1})", Name, Number);
    }
}
