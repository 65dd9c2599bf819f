using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    internal class EventReader
    {
        private readonly Action _eventsRead;
        private readonly IEventStatusParameter _parameter;
        private readonly List<Event> _eventStructures;
        private DateTime _timeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventReader"/> class.
        /// </summary>
        /// <param name="eventParameterName">Name of event parameter.</param>
        /// <param name="parameterDocument">ParameterDocument object.</param>
        /// <param name="eventsRead">Delegate to be called when events are read.</param>
        internal EventReader(string eventParameterName, IParameterDocument parameterDocument, Action eventsRead)
        {
            _eventsRead = eventsRead;
            _eventStructures = new List<Event>();
            // MinValue marks that no status has arrived yet; Events reports "No events available."
            // until the first change.
            _timeStamp = DateTime.MinValue;

            var name = new ParameterName(eventParameterName);
            _parameter = parameterDocument.GetEventStatusParameter(name);

            if (_parameter == null)
            {
                throw new ArgumentException("Event parameter cannot be found.");
            }

            // The handler is attached before UpdateValue, so a status change raised during that
            // call is not missed.
            _parameter.StatusChanged += EventStatusChanged;
            _parameter.UpdateValue();
        }

        /// <summary>
        /// Gets the events read.
        /// </summary>
        internal EventValue Events
        {
            get
            {
                return new EventValue(_timeStamp, _timeStamp == DateTime.MinValue ? "No events available." : String.Empty, _eventStructures);
            }
        }

        /// <summary>
        /// Event handler for the status changed event.
        /// </summary>
        /// <param name="values">Values read.</param>
        private void EventStatusChanged(IStructure[] values)
        {
            // The handler unhooks itself on the first change, so events are read only once per
            // reader and the list is never filled twice.
            _parameter.StatusChanged -= EventStatusChanged;

            _timeStamp = DateTime.Now;

            foreach (var value in values)
            {
                _eventStructures.Add(new Event(_parameter, value));
            }

            // The callback runs synchronously on whatever thread raised StatusChanged; no
            // dispatcher is used here.
            _eventsRead();
        }
    }
}
