/*
 * A limit-free write constraint: it accepts every value, is ready at once and describes nothing;
 * the private constructor leaves one shared instance.
 */
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The constraint of a parameter without limits: every value the data type accepts is valid.
    /// </summary>
    public sealed class NullWriteConstraint : IWriteConstraint
    {
        public static readonly NullWriteConstraint SINGLETON = new NullWriteConstraint();

        private NullWriteConstraint()
        {
        }

        /// <summary>
        /// The constraint is ready from the start, so handlers are dropped and never called.
        /// </summary>
        public event WriteConstraintReadyDelegate WriteConstraintReady
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Null marks an open side, as in RangeWriteConstraint.
        /// </summary>
        public TextValue Minimum => null;

        public TextValue Maximum => null;

        public void Dispose()
        {
        }

        public bool IsValid(TextValue value) => true;

        public bool IsReady() => true;

        /// <summary>
        /// No limits, so nothing to describe.
        /// </summary>
        public string ToString(string numberFormat, CultureInfo cultureInfo) => string.Empty;

        public override string ToString() => string.Empty;
    }
}
