using System;
using System.Text;

namespace Obtanix.Automation
{
    /// <summary>
    /// Class that captures a single reading from a single lookup table parameter.
    /// </summary>
    public class LookupTableValue : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[][] _indexArray;
        private readonly IConvertible[] _outputArray;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTableValue"/> class.
        /// </summary>
        /// <param name="timeStamp">Time stamp value of the structure received.</param>
        /// <param name="errorMessage">Error message received.</param>
        /// <param name="indexArray">Lookup table parameter's index array values.</param>
        /// <param name="outputArray">Lookup table parameter's output array values.</param>
        public LookupTableValue(DateTime timeStamp, string errorMessage, IConvertible[][] indexArray, IConvertible[] outputArray)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _indexArray = indexArray;
            _outputArray = outputArray;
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
        /// Gets the lookup table's index array.
        /// </summary>
        public IConvertible[][] IndexArray
        {
            get { return _indexArray; }
        }

        /// <summary>
        /// Gets the lookup table's output array.
        /// </summary>
        public IConvertible[] OutputArray
        {
            get { return _outputArray; }
        }

        /// <summary>
        /// Pretty print the object.
        /// </summary>
        /// <returns>String representing the object.</returns>
        public override string ToString()
        {
            // A null index array prints as empty even if the output array holds values.
            if (_indexArray == null)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            foreach (var indexArray in _indexArray)
            {
                if (indexArray == null)
                {
                    stringBuilder.Append(", ");
                    continue;
                }

                foreach (var data in indexArray)
                {
                    if (data == null)
                    {
                        stringBuilder.Append(", ");
                        continue;
                    }

                    stringBuilder.Append(data + ", ");
                }
            }

            // Output values come after all index values in one flat list, and a null output array
            // throws here.
            foreach (var data in _outputArray)
            {
                if (data == null)
                {
                    stringBuilder.Append(", ");
                    continue;
                }

                stringBuilder.Append(data + ", ");
            }

            // For example, index rows {1} and {2} with output {10, 20} build "1, 2, 10, 20, ", and
            // trimming the last two characters gives "1, 2, 10, 20". Empty arrays print as empty.
            if (stringBuilder.Length == 0)
            {
                return string.Empty;
            }

            return stringBuilder.ToString(0, stringBuilder.Length - 2);  // Remove the last ',' and ' '
        }
    }
}
