/*
 * Holds one read result, fixed at construction and exposed read-only: a time stamp, an error
 * message and the converted data. ToString yields an empty string when there is no data, which is
 * the case for every failed read built by the value store.
 */
namespace Obtanix.Automation {
    using System;

    public class Value : IValue {
        public Value(DateTime timeStamp, string errorMessage, IConvertible value) {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _value = value;
        }
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible _value;

        #region IValue Members
        public DateTime TimeStamp {
            get { return _timeStamp; }
        }

        public string ErrorMessage {
            get { return _errorMessage; }
        }

        public IConvertible Data {
            get { return _value; }
        }

        public override string ToString() {
            return _value == null ? string.Empty : _value.ToString();
        }
        #endregion
    }
}
