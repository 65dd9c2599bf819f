using System;
using System.Text;

namespace Obtanix.Automation
{
    /// <summary>
    /// Class that captures a single reading from a single non-composite parameter.
    /// </summary>
    public class ArrayValue : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[] _values;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayValue"/> class.
        /// </summary>
        /// <param name="timeStamp">Time stamp value.</param>
        /// <param name="errorMessage">Error string.</param>
        /// <param name="values">Parameter's read values.</param>
        public ArrayValue(DateTime timeStamp, string errorMessage, IConvertible[] values)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _values = values;
        }

        /// <summary>
        /// Gets the time stamp of reading.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Gets the parameter's read values.
        /// </summary>
        public IConvertible[] Data
        {
            get { return _values; }
        }

        /// <summary>
        /// Pretty print the object.
        /// </summary>
        /// <returns>String representing the object.</returns>
        public override string ToString()
        {
            // A null or empty array prints as empty; a null element prints as an empty slot between
            // separators.
            if (_values == null || _values.Length == 0)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            foreach (var data in _values)
            {
                if (data == null)
                {
                    stringBuilder.Append(", ");
                    continue;
                }

                stringBuilder.Append(data + ", ");
            }

            // Every element adds ", ", so the last two characters are cut. For example, values 1
            // and 2 build "1, 2, " and print "1, 2".
            return stringBuilder.ToString(0, stringBuilder.Length - 2);  // Remove the last ',' and ' '
        }
    }
}
