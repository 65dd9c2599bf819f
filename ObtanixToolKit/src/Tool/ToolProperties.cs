/*
 * Holds a tool's descriptive settings with custom serialization and change tracking: a name,
 * version and description as localized strings, a help file name, a localization add-in name and
 * two home-page flags. Setters raise PropertyChanged with a property name and set a dirty flag,
 * which callers read through HasChanges and reset with ClearHasChanges. Deserialization picks one
 * of two stored layouts based on the document context version. The localization methods collect or
 * rebuild the indices of the three localized strings, going through the setters so that the
 * rebuilt strings count as changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class ToolProperties : ISerializable, ILocalizable
    {
        private LocalizedString _name;
        private LocalizedString _version;
        private string _helpFileName;
        private LocalizedString _description;
        private bool _hideHomePage;
        private string _localizationAddInName;

        /// <summary>
        /// The dirty flag is not persisted, so a freshly deserialized instance reports HasChanges
        /// as false.
        /// </summary>
        [NonSerialized]
        private bool _hasChanges;
        /// <summary>
        /// True is only the default for newly constructed instances; deserialization overwrites it
        /// from the stream.
        /// </summary>
        private bool _showToolPropertiesOnHomePage = true;

        /// <summary>
        /// Version and description start as empty-text localized strings so their setters can call
        /// Equals on a non-null value; the help file and add-in names stay null.
        /// </summary>
        public ToolProperties(string toolName)
        {
            _name = new LocalizedString(toolName);
            _version = new LocalizedString(string.Empty);
            _description = new LocalizedString(string.Empty);
        }

        protected ToolProperties(SerializationInfo info, StreamingContext context)
        {
            var documentContext = context.Context as DocumentSerializationContext;

            // With no document context, or with a document version of 31 or higher, the three
            // texts are read as LocalizedString objects together with the add-in name. Older
            // documents stored plain strings and no add-in name, so those strings are wrapped
            // without localization indices.
            if (documentContext == null | (documentContext != null && documentContext.Version >= 31))
            {
                _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
                _version = (LocalizedString)info.GetValue("_version", typeof(LocalizedString));
                _description = (LocalizedString)info.GetValue("_description", typeof(LocalizedString));
                _localizationAddInName = info.GetString("_localizationAddInName");
            }
            else
            {
                _name = new LocalizedString(info.GetString("_name"));
                _version = new LocalizedString(info.GetString("_version"));
                _description = new LocalizedString(info.GetString("_description"));
            }

            // These entries are read in both layouts, so every supported stream must contain them;
            // otherwise SerializationInfo throws.
            _helpFileName = info.GetString("_helpFileName");
            _hideHomePage = info.GetBoolean("_hideHomePage");
            _showToolPropertiesOnHomePage = info.GetBoolean("_showToolPropertiesOnHomePage");
        }

        /// <summary>
        /// Always writes the newer layout, including the add-in name even when it is null, so a
        /// saved object is read back through the LocalizedString branch.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_version", _version);
            info.AddValue("_description", _description);
            info.AddValue("_helpFileName", _helpFileName);
            info.AddValue("_hideHomePage", _hideHomePage);
            info.AddValue("_showToolPropertiesOnHomePage", _showToolPropertiesOnHomePage);
            info.AddValue("_localizationAddInName", _localizationAddInName);
        }

        public LocalizedString ToolName
        {
            get
            {
                return _name;
            }
            set
            {
                // The event fires and the dirty flag is set only when the new value differs by
                // Equals.
                if (!_name.Equals(value))
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public LocalizedString Version
        {
            get
            {
                return _version;
            }
            set
            {
                if (!_version.Equals(value))
                {
                    _version = value;
                    NotifyPropertyChanged("Version");
                }
            }
        }

        public string HelpFileName
        {
            get
            {
                return _helpFileName;
            }
            set
            {
                // Keeps only the part after the last backslash, so "C:\Docs\help.chm" becomes
                // "help.chm". A name without a backslash is kept whole, because LastIndexOf
                // returns -1 and Substring starts at 0. An empty value is stored as null.
                if (String.IsNullOrEmpty(value))
                    _helpFileName = null;
                else
                    _helpFileName = value.Substring(value.LastIndexOf("\\") + 1);

                // Raised unconditionally, so assigning the same file name still marks the object
                // as changed.
                NotifyPropertyChanged("HelpFileName");
            }
        }

        public string LocalizationAddInName
        {
            get
            {
                return _localizationAddInName;
            }
            set
            {
                // An empty string is normalised to null, so "no add-in" has a single
                // representation.
                if (String.IsNullOrEmpty(value))
                    _localizationAddInName = null;
                else
                    _localizationAddInName = value;

                NotifyPropertyChanged("LocalizationAddInName");
            }
        }

        public LocalizedString Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Unlike ToolName and Version, this setter tolerates a null current description,
                // such as one read back from the stream.
                if (_description == null || !_description.Equals(value))
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool HideHomePage
        {
            get
            {
                return _hideHomePage;
            }
            set
            {
                if (_hideHomePage != value)
                {
                    _hideHomePage = value;
                    NotifyPropertyChanged("HideHomePage");
                }
            }
        }

        public bool ShowPropertiesOnHomePage
        {
            get
            {
                return _showToolPropertiesOnHomePage;
            }
            set
            {
                if (_showToolPropertiesOnHomePage != value)
                {
                    _showToolPropertiesOnHomePage = value;
                    NotifyPropertyChanged("ShowPropertiesOnHomePage");
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
        }

        public void ClearHasChanges()
        {
            _hasChanges = false;
        }

        [field: NonSerialized]
        public event Action<string> PropertyChanged;

        /// <summary>
        /// The event is invoked before the flag is set, so a handler that reads HasChanges during
        /// the callback still sees the previous value.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(property);
            }
            _hasChanges = true;
        }

        /// <summary>
        /// Adds the three indices in the order name, version, description; this method does no
        /// deduplication, so how duplicates are handled depends on the collection.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(ToolName.LocalizationIndex);
            indices.Add(Version.LocalizationIndex);
            indices.Add(Description.LocalizationIndex);
        }

        /// <summary>
        /// Rebuilds each string from its default text with an index from LocalizationProvider;
        /// because this goes through the setters, each string that is not Equal to its old value
        /// raises an event and sets HasChanges.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            ToolName = new LocalizedString(ToolName.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ToolName.DefaultText));
            Version = new LocalizedString(Version.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Version.DefaultText));
            Description = new LocalizedString(Description.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Description.DefaultText));
        }

        /// <summary>
        /// Removes the indices by rebuilding each string from its default text alone, again through
        /// the change-tracking setters.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            ToolName = new LocalizedString(ToolName.DefaultText);
            Version = new LocalizedString(Version.DefaultText);
            Description = new LocalizedString(Description.DefaultText);
        }
    }
}
