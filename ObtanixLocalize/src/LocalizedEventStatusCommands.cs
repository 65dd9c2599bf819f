/*
 * Wraps an event-status descriptor so its command and command-all names can be shown through
 * LocalizationProvider, using two localization indices held per instance. Get reuses an existing
 * wrapper while its descriptor still equals the new one, so indices already assigned carry over;
 * otherwise it builds a fresh wrapper whose indices start null. AssignLocalizationIndices asks the
 * provider for both indices, ClearLocalizationIndices drops them, and both then raise
 * CommandIndiciesChanged so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    [Serializable]
    [TypeConverter(typeof(LocalizedEventStatusCommandsConverter))]
    public class LocalizedEventStatusCommands
    {
        private readonly EventStatusDescriptor _descriptor;
        private string _commandLocIndex;
        private string _commandAllLocIndex;

        public event EventHandler CommandIndiciesChanged;

        private LocalizedEventStatusCommands(EventStatusDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// A null existing wrapper, or one whose descriptor differs from parameterDescriptor,
        /// yields a new instance with no indices; an equal descriptor returns the same object
        /// unchanged.
        /// </summary>
        public static LocalizedEventStatusCommands Get(LocalizedEventStatusCommands existingLocalizedCommands, EventStatusDescriptor parameterDescriptor)
        {
            if (existingLocalizedCommands == null)
                return new LocalizedEventStatusCommands(parameterDescriptor);

            return existingLocalizedCommands.GetCommands(parameterDescriptor);
        }

        private LocalizedEventStatusCommands GetCommands(EventStatusDescriptor parameterDescriptor)
        {
            // Equality is decided by the descriptor's own Equals, and a replacement instance does
            // not copy the old indices.
            if (!parameterDescriptor.Equals(_descriptor))
                return new LocalizedEventStatusCommands(parameterDescriptor);

            return this;
        }

        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }

        [Browsable(false)]
        public bool HasCommand
        {
            get { return _descriptor.IsSelectionSupported; }
        }

        [Browsable(false)]
        public bool HasCommandAll
        {
            // Command-all support depends only on communication properties being present,
            // independent of HasCommand.
            get { return _descriptor.CommandCommunicationProperties != null; }
        }

        [Browsable(false)]
        public string DefaultCommandName
        {
            get { return _descriptor.CommandName; }
        }

        [Browsable(false)]
        public string DefaultCommandAllName
        {
            get { return _descriptor.CommandAllName; }
        }

        [Browsable(false)]
        public string CommandName
        {
            get { return LocalizationProvider.LocalizedText(_commandLocIndex, _descriptor.CommandName); }
        }

        [Browsable(false)]
        public string CommandAllName
        {
            get { return LocalizationProvider.LocalizedText(_commandAllLocIndex, _descriptor.CommandAllName); }
        }

        /// <summary>
        /// Maps a default (unlocalized) name back to its index field, checking the command name
        /// first, so if both default names are equal the command index is returned. A name matching
        /// neither throws ArgumentException, and a null defaultName throws NullReferenceException
        /// from the Equals call.
        /// </summary>
        public string GetLocalizationIndex(string defaultName)
        {
            if (defaultName.Equals(_descriptor.CommandName))
                return _commandLocIndex;

            if (defaultName.Equals(_descriptor.CommandAllName))
                return _commandAllLocIndex;

            throw new ArgumentException();
        }

        public override string ToString()
        {
            return CommandName + ", " + CommandAllName;
        }

        private void AddLocalizationIndex(ICollection<string> indices, string index)
        {
            // Null or empty indices are skipped, so an instance with no assigned indices adds
            // nothing.
            if (!string.IsNullOrEmpty(index))
                indices.Add(index);
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            AddLocalizationIndex(indices, _commandLocIndex);
            AddLocalizationIndex(indices, _commandAllLocIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Each index is looked up from the descriptor name as an array together with that
            // command's default name.
            _commandLocIndex = LocalizationProvider.GetLocalizationIndex(_descriptor.Name.AsArray, _descriptor.CommandName);
            _commandAllLocIndex = LocalizationProvider.GetLocalizationIndex(_descriptor.Name.AsArray, _descriptor.CommandAllName);
            NotifyChanged();
        }

        public void ClearLocalizationIndices()
        {
            _commandLocIndex = null;
            _commandAllLocIndex = null;
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list even if a subscriber detaches in between.
            var handler = CommandIndiciesChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
