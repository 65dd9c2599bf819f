using System;
using System.Collections.Generic;
using Obtanix.Localize;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The name of a device in a tool. One instance is shared by everything that refers to the
    /// device, so a rename reaches all of them through Renamed. Saved in tool files.
    /// </summary>
    [Serializable]
    public class DeviceName
    {
        private LocalizedString _localizedName;

        /// <summary>
        /// Raised with the previous default name after LocalizedName is replaced.
        /// </summary>
        [field: NonSerialized]
        public event Action<string> Renamed;

        public DeviceName(string name)
        {
            _localizedName = new LocalizedString(name);
        }

        public LocalizedString LocalizedName
        {
            get { return _localizedName; }
            set
            {
                string oldName = DefaultName;
                _localizedName = value;
                Renamed?.Invoke(oldName);
            }
        }

        /// <summary>
        /// The untranslated name; bindings and lookups use it.
        /// </summary>
        public string DefaultName => _localizedName.DefaultText;

        /// <summary>
        /// Two names match when their untranslated texts are the same, whatever their translation
        /// keys.
        /// </summary>
        public bool Matches(DeviceName other)
        {
            return other != null && Matches(other.DefaultName);
        }

        public bool Matches(string name)
        {
            return string.Equals(DefaultName, name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Equal to another DeviceName, or to a LocalizedString, holding the same localized name.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceName other = obj as DeviceName;
            if (other != null)
            {
                return _localizedName.Equals(other._localizedName);
            }
            return _localizedName.Equals(obj as LocalizedString);
        }

        public override int GetHashCode() => _localizedName.GetHashCode();

        public override string ToString() => _localizedName.ToString();

        #region Localization

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            if (_localizedName.LocalizationIndex != null)
            {
                indices.Add(_localizedName.LocalizationIndex);
            }
        }

        public void AssignLocalizationIndices()
        {
            _localizedName = new LocalizedString(DefaultName, LocalizationProvider.GetLocalizationIndex(null, DefaultName));
        }

        public void ClearLocalizationIndices()
        {
            _localizedName = new LocalizedString(DefaultName);
        }

        #endregion
    }
}
