/*
 * Reads a stored event status descriptor and two localization indexes from serialized data, and
 * exposes the descriptor's commands as localized strings. Only the deserialization constructor
 * fills the fields. Commands then pairs each command with the index that matches its kind.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Serialization
{
    [Serializable]
    class Version47FormatClassConverter : ISerializable
    {
        EventStatusDescriptor _descriptor;

        string _commandLocIndex;
        string _commandAllLocIndex;

        protected Version47FormatClassConverter(SerializationInfo info,
            StreamingContext context)
        {
            _commandLocIndex = info.GetString("_commandLocIndex");
            _commandAllLocIndex = info.GetString("_commandAllLocIndex");
            _descriptor = (EventStatusDescriptor)info.GetValue("_descriptor", typeof(EventStatusDescriptor));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Builds a new dictionary on every get. A descriptor with no command list yields an empty
        /// dictionary, and a command that compares equal to one already added makes Add throw.
        /// </summary>
        public Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> Commands
        {
            get
            {
                Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> retVal = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();

                if (_descriptor.Commands != null)
                {
                    foreach (EventStatusDescriptor.CommandDescriptor command in _descriptor.Commands)
                    {
                        // Commands flagged IsCommandAll take _commandAllLocIndex and every other
                        // command takes _commandLocIndex, each paired with the command's own name.
                        if (command.IsCommandAll)
                        {
                            retVal.Add(command, new LocalizedString(command.Name, _commandAllLocIndex));
                        }

                        else
                        {
                            retVal.Add(command, new LocalizedString(command.Name, _commandLocIndex));
                        }
                    }
                }

                return retVal;
            }
        }
    }
}
