using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Obtanix.SettingsConversion;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Finds the conversion of a settings file to a SID. The conversion libraries are the public
    /// classes implementing ISettingsConversionLibrary2, with a constructor taking nothing, in
    /// the assemblies (*.dll) of the settings conversion folder; the one that converts to the
    /// SID's specification from the file's is used.
    /// </summary>
    public class SettingsConversionBuilder : IDisposable
    {
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _originalSettings;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _settingsConversionDirectory;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly List<ISettingsConversionLibrary2> _libraries = new List<ISettingsConversionLibrary2>();

        public SettingsConversionBuilder(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor,
                                         string settingsConversionDirectory, ISynchronizeInvoke synchronizer)
        {
            _targetSidDocument = targetSidDocument;
            _originalSettings = originalSettings;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Null when no library converts the file to the SID.
        /// </summary>
        public SettingsConversion Build()
        {
            LoadLibraries();
            ISettingsConversionLibrary2 library = _libraries.FirstOrDefault(candidate => candidate.Specification == _targetSidDocument.Specification &&
                                                                                         candidate.CanConvertFrom(_originalSettings.SidSpecification));
            if (library == null)
            {
                return null;
            }
            _libraries.Remove(library);
            return new SettingsConversion2(_targetSidDocument, _originalSettings, _settingsEditor, _settingsConversionDirectory, _synchronizer, library);
        }

        /// <summary>
        /// Disposes the libraries loaded and not used.
        /// </summary>
        public void Dispose()
        {
            foreach (IDisposable library in _libraries.OfType<IDisposable>())
            {
                library.Dispose();
            }
            _libraries.Clear();
        }

        /// <summary>
        /// An assembly that cannot be loaded is traced and passed over.
        /// </summary>
        private void LoadLibraries()
        {
            if (!Directory.Exists(_settingsConversionDirectory))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(_settingsConversionDirectory, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
                    {
                        if (typeof(ISettingsConversionLibrary2).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                        {
                            _libraries.Add((ISettingsConversionLibrary2)Activator.CreateInstance(type));
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Settings conversion library " + path + " not loaded: " + e.Message, "Settings");
                }
            }
        }
    }
}
