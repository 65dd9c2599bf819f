using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Obtanix.Localize
{
    /// <summary>
    /// Gives the text of a translation key (localization index) in the current culture.
    /// Translations are .resx files named by culture ("de.resx", "de-AT.resx"), each entry named
    /// by its key, in two folders: the open tool's resources folder ("&lt;tool file&gt;.Resources")
    /// and the localization add-in folder. A key is looked up in the current culture and then in
    /// each parent culture; at each level the tool's file wins over the add-in's. Where no file
    /// holds the key the default text is shown.
    /// </summary>
    public static class LocalizationProvider
    {
        private const string TranslationFileExtension = ".resx";

        private static CultureInfo _currentCulture = CultureInfo.CurrentUICulture;
        private static string _localizationAddInFolderPath;
        private static DirectoryInfo _resourcesFolder;
        private static Dictionary<string, string> _resourceSet = new Dictionary<string, string>();

        public static event Action<CultureInfo> CurrentCultureChanged;

        /// <summary>
        /// Raised with the new value of AddInAssigned when it changes.
        /// </summary>
        public static event Action<bool> LocalizationAddInChanged;

        /// <summary>
        /// Setting another culture loads its translations before CurrentCultureChanged is raised.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                if (value == null || value.Equals(_currentCulture))
                    return;

                _currentCulture = value;
                UpdateResourceSet();

                var handler = CurrentCultureChanged;
                if (handler != null)
                    handler(value);
            }
        }

        /// <summary>
        /// The folder of the localization add-in. The add-in is assigned while the folder exists;
        /// its translations then apply to every tool.
        /// </summary>
        public static string LocalizationAddInFolderPath
        {
            get { return _localizationAddInFolderPath; }
            set
            {
                bool wasAssigned = AddInAssigned;
                _localizationAddInFolderPath = value;
                UpdateResourceSet();

                var handler = LocalizationAddInChanged;
                if (handler != null && AddInAssigned != wasAssigned)
                    handler(AddInAssigned);
            }
        }

        public static bool AddInAssigned
        {
            get { return !string.IsNullOrEmpty(_localizationAddInFolderPath) && Directory.Exists(_localizationAddInFolderPath); }
        }

        /// <summary>
        /// The open tool's translations; they are read by UpdateResourceSet.
        /// </summary>
        public static DirectoryInfo ResourcesFolder
        {
            get { return _resourcesFolder; }
            set { _resourcesFolder = value; }
        }

        /// <summary>
        /// The cultures the open tool has translations for.
        /// </summary>
        public static CultureInfo[] ResourceLocales
        {
            get
            {
                if (_resourcesFolder == null || !Directory.Exists(_resourcesFolder.FullName))
                    return new CultureInfo[0];

                var cultures = new List<CultureInfo>();
                foreach (string file in Directory.GetFiles(_resourcesFolder.FullName, "*" + TranslationFileExtension))
                {
                    // Files not named by a culture are not translations.
                    try
                    {
                        CultureInfo culture = CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file));
                        if (!culture.Equals(CultureInfo.InvariantCulture))
                            cultures.Add(culture);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return cultures.ToArray();
            }
        }

        public static bool ResourceLocalesAvailable
        {
            get { return ResourceLocales.Length > 0; }
        }

        /// <summary>
        /// Reads the translations of the current culture and its parents from the add-in folder
        /// and the tool's resources folder.
        /// </summary>
        public static void UpdateResourceSet()
        {
            var cultures = new List<CultureInfo>();
            for (CultureInfo culture = _currentCulture; !culture.Equals(CultureInfo.InvariantCulture); culture = culture.Parent)
                cultures.Insert(0, culture);

            // From the most general culture on, so a more specific translation replaces a general
            // one.
            var resourceSet = new Dictionary<string, string>();
            foreach (CultureInfo culture in cultures)
            {
                ReadTranslations(resourceSet, _localizationAddInFolderPath, culture);
                ReadTranslations(resourceSet, _resourcesFolder == null ? null : _resourcesFolder.FullName, culture);
            }
            _resourceSet = resourceSet;
        }

        private static void ReadTranslations(Dictionary<string, string> resourceSet, string folder, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(folder))
                return;

            string fileName = Path.Combine(folder, culture.Name + TranslationFileExtension);
            if (!File.Exists(fileName))
                return;

            using (var reader = new ResXResourceReader(fileName))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // An empty translation is one not made yet.
                    string text = entry.Value as string;
                    if (!string.IsNullOrEmpty(text))
                        resourceSet[(string)entry.Key] = text;
                }
            }
        }

        /// <summary>
        /// Forgets the closed tool's translations; the add-in's stay.
        /// </summary>
        public static void Clear()
        {
            _resourcesFolder = null;
            UpdateResourceSet();
        }

        /// <summary>
        /// The key of a text: the owner's name levels and the default text, so the same text of
        /// the same owner always gets the same key. A text with no owner (null) is keyed by itself;
        /// an empty text gets no key.
        /// </summary>
        public static string GetLocalizationIndex(string[] nameParts, string defaultText)
        {
            if (string.IsNullOrEmpty(defaultText))
                return null;

            if (nameParts == null || nameParts.Length == 0)
                return defaultText;

            return string.Join(".", nameParts) + ":" + defaultText;
        }

        public static string LocalizedText(string localizationIndex, string defaultText)
        {
            string text;
            if (!string.IsNullOrEmpty(localizationIndex) && _resourceSet.TryGetValue(localizationIndex, out text))
                return text;

            return defaultText;
        }
    }
}
