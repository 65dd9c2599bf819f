using System;
using System.ComponentModel;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Converts a settings file to a SID. Start tells through ReadyToConvert that a conversion
    /// library converts the file (ConvertSettings then runs it), or through SpecificationMismatch
    /// that none does, which leaves the differences to the user; where the SID enforces
    /// conversion by a library, that fails instead. The converted file is checked against the
    /// SID: the settings the conversion left out or could not fill go to the user messages, the
    /// missing ones take their initial values where the SID allows it, and the file goes to
    /// finished.
    /// </summary>
    public class ConvertSettingsProcedure : IDisposable
    {
        private readonly SettingsFile _settingsFile;
        private readonly string _settingsConversionDirectory;
        private readonly ISettingsEditor _settingsEditor;
        private readonly ISidDocument _targetSidDocument;
        private readonly Action<SettingsFile> _finished;
        private readonly Action<string> _failed;
        private readonly ISynchronizeInvoke _synchronizer;
        private SettingsConversion _conversion;
        private IUserMessages _userMessages;
        private bool _failedReported;
        private bool _disposed;

        public event Action<string> SpecificationMismatch;
        public event Action<string> ReadyToConvert;

        public ConvertSettingsProcedure(SettingsFile settingsFile, string settingsConversionDirectory, ISettingsEditor settingsEditor, ISidDocument targetSidDocument,
                                        Action<SettingsFile> finished, Action<string> failed, ISynchronizeInvoke synchronizer)
        {
            _settingsFile = settingsFile;
            _settingsConversionDirectory = settingsConversionDirectory;
            _settingsEditor = settingsEditor;
            _targetSidDocument = targetSidDocument;
            _finished = finished;
            _failed = failed;
            _synchronizer = synchronizer;
        }

        public void Start()
        {
            using (var builder = new SettingsConversionBuilder(_targetSidDocument, _settingsFile, _settingsEditor, _settingsConversionDirectory, _synchronizer))
            {
                _conversion = builder.Build();
            }
            string message = "The settings file is intended for application " + _settingsFile.SidSpecification + ", the device runs " + _targetSidDocument.Specification + ".";
            if (_conversion != null && _conversion.CanConvert)
            {
                ReadyToConvert?.Invoke(message);
            }
            else if (_targetSidDocument.EnforceStrictSettingsConversion)
            {
                Fail(message + " No settings conversion library converts the file.");
            }
            else
            {
                SpecificationMismatch?.Invoke(message);
            }
        }

        public void ConvertSettings(IUserMessages userMessages)
        {
            _userMessages = userMessages;
            _conversion.Convert(_settingsFile.FilePath, userMessages, Converted, Fail);
        }

        public void Cancel(string reason)
        {
            _conversion?.ClearListeners();
            Fail(reason);
        }

        public void Dispose()
        {
            _disposed = true;
            _conversion?.Dispose();
            _conversion = null;
        }

        private void Converted(SettingsFile convertedSettings)
        {
            var result = new ConversionResult(convertedSettings, convertedSettings.GetConversionDifference(_settingsFile, _targetSidDocument),
                                              _targetSidDocument.AllowPartialSettingsCreation, _targetSidDocument.AllowSettingsCreationFromDefaultValues, _settingsFile.IsPartial);
            result.WriteWarningsAndErrors(_userMessages);
            if (result.CanCompleteConversion)
            {
                result.CompleteConversion(null, _targetSidDocument, _settingsFile.LoadMessage, _settingsFile.ShowLoadMessageAsWarning);
            }
            if (!_failedReported && !_disposed)
            {
                _finished(convertedSettings);
            }
        }

        /// <summary>
        /// Reported once, also after the converted file was handed on (a caller cancels when the
        /// user messages hold errors).
        /// </summary>
        private void Fail(string reason)
        {
            if (!_failedReported && !_disposed)
            {
                _failedReported = true;
                _failed(reason);
            }
        }
    }
}
