/*
 * Checks text values by asking the string descriptor whether it can parse them; with no bounds or
 * other parameters to wait for, the constraint is ready from the start.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Limits a text to the bytes its string type holds on the device.
    /// </summary>
    public class StringWriteConstraint : IWriteConstraint
    {
        private readonly StringDescriptor _descriptor;

        public StringWriteConstraint(StringDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// Handlers are dropped, since readiness never changes and the event is never raised.
        /// </summary>
        public event WriteConstraintReadyDelegate WriteConstraintReady
        {
            add { }
            remove { }
        }

        public TextValue Minimum => null;

        public TextValue Maximum => null;

        public void Dispose()
        {
        }

        public bool IsValid(TextValue value) => _descriptor.CanParse(value);

        public bool IsReady() => true;

        /// <summary>
        /// Number format and culture are ignored; the text shows only the byte limit.
        /// </summary>
        public string ToString(string numberFormat, CultureInfo cultureInfo) => ToString();

        public override string ToString() => "Maximum length: " + _descriptor.MaxSize;
    }
}
