using System;
using System.Collections.Generic;

namespace Obtanix.Automation
{
    /// <summary>
    /// The events of an event status parameter as read once, with the time they were read; no
    /// events and an error message when they could not be.
    /// </summary>
    public class EventValue : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly Event[] _events;

        public EventValue(DateTime timeStamp, string errorMessage, List<Event> events)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _events = events == null ? new Event[0] : events.ToArray();
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public Event[] Events
        {
            get { return _events; }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, Array.ConvertAll(_events, e => e.ToString()));
        }
    }
}
