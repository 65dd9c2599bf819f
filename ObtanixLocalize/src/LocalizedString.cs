using System;
using System.ComponentModel;

namespace Obtanix.Localize
{
    /// <summary>
    /// A text shown to the user: its default text and, once assigned, the translation key
    /// (localization index) under which LocalizationProvider finds it in the current culture.
    /// ToString gives the translation, or the default text where none exists. Saved in tool files,
    /// so the field names are part of the file format.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(LocalizedStringConverter))]
    public class LocalizedString
    {
        private readonly string _defaultText;
        private readonly string _localizationIndex;

        public LocalizedString(string defaultText)
            : this(defaultText, null)
        {
        }

        /// <summary>
        /// A copy keeps the translation key.
        /// </summary>
        public LocalizedString(LocalizedString other)
            : this(other._defaultText, other._localizationIndex)
        {
        }

        public LocalizedString(string defaultText, string localizationIndex)
        {
            _defaultText = defaultText ?? string.Empty;
            _localizationIndex = localizationIndex;
        }

        public string DefaultText
        {
            get { return _defaultText; }
        }

        /// <summary>
        /// Null while no key is assigned.
        /// </summary>
        public string LocalizationIndex
        {
            get { return _localizationIndex; }
        }

        public static bool IsNullOrEmpty(LocalizedString value)
        {
            return value == null || string.IsNullOrEmpty(value.ToString());
        }

        public override string ToString()
        {
            return LocalizationProvider.LocalizedText(_localizationIndex, _defaultText);
        }

        public override bool Equals(object obj)
        {
            LocalizedString other = obj as LocalizedString;
            return other != null && other.GetType() == GetType() && other._defaultText == _defaultText &&
                   other._localizationIndex == _localizationIndex;
        }

        public override int GetHashCode()
        {
            return _defaultText.GetHashCode();
        }

        public static bool operator ==(LocalizedString left, LocalizedString right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(LocalizedString left, LocalizedString right)
        {
            return !(left == right);
        }
    }
}
