/*
 * Holds the outcome of converting a settings file: the converted SettingsFile, its difference
 * report against the reference, and three flags fixed at construction. The query properties decide
 * whether conversion may finish. CompleteConversion then writes mapped values and fills in missing
 * settings, and WriteWarningsAndErrors turns the same difference lists into user messages. All
 * checks read the difference lists live, so resolving names in the difference changes their
 * results.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class ConversionResult
    {
        private const string ExtraSourceSettingMessage = "Setting {0} was ignored because it doesn't exist in the device application.";
        private const string MissingTargetMessage = "Setting {0} is missing.";
        private const string NotifyInitialValuesUsedMessage = " Initial value from the application was used.";
        private const string HiddenParamString = "<Hidden Parameter>";

        private readonly bool _targetAllowsPartialSettings;
        private readonly bool _targetContainsInitialValues;
        private readonly bool _originalSettingsIsPartial;

        public ConversionResult(SettingsFile settingsFile, SettingsFileDifference settingsFileDifference, bool targetAllowsPartialSettings, bool targetContainsInitialValues, bool originalSettingsIsPartial)
        {
            SettingsFile = settingsFile;
            SettingsFileDifference = settingsFileDifference;
            _targetAllowsPartialSettings = targetAllowsPartialSettings;
            _targetContainsInitialValues = targetContainsInitialValues;
            _originalSettingsIsPartial = originalSettingsIsPartial;
        }

        public SettingsFile SettingsFile { get; }

        public SettingsFileDifference SettingsFileDifference { get; }

        public bool CanCompleteConversion
        {
            // Having no unmatched reference setting also lets conversion proceed, whatever the other
            // flags are.
            get { return _targetAllowsPartialSettings || SettingsFileDifference.UnmatchedReferenceSettings.Count == 0 || _targetContainsInitialValues || TargetIsComplete; }
        }

        /// <summary>
        /// Holds only with both flags off, no warnings or errors and no missing target settings,
        /// which means no unmatched reference settings and no data type differences.
        /// </summary>
        private bool TargetIsComplete
        {
            get
            {
                return !_targetAllowsPartialSettings && !_targetContainsInitialValues && !HasWarningsOrErrors && !HasMissingTargetSettings;
            }
        }

        public bool HasWarningsOrErrors
        {
            // Since && binds tighter than ||, unmatched reference settings count only when partial
            // settings are not allowed, while unmatched other settings or any data type difference
            // always count.
            get { return SettingsFileDifference.UnmatchedReferenceSettings.Count > 0 && !_targetAllowsPartialSettings || SettingsFileDifference.UnmatchedOtherSettings.Count > 0 || SettingsFileDifference.DataTypeDifferences.Count > 0; }
        }

        public bool HasMissingTargetSettings
        {
            get { return SettingsFileDifference.HasUnmatchedReferenceSettings; }
        }

        public bool CompleteConversion(IEnumerable<SettingsMap> settingsMaps, ISidDocument sidDocument, string originalLoadMessage, bool showLoadMessageAsWarning)
        {
            if (settingsMaps != null)
            {
                foreach (var settingsMap in settingsMaps)
                {
                    settingsMap.MapValue(SettingsFile, sidDocument);
                }
            }

            // Maps write their values first. MakeComplete then receives the unmatched reference
            // descriptors joined with the data type difference keys, and its result decides
            // whether the file stays flagged partial.
            var allMissingSettingsHaveBeenAdded = SettingsFile.MakeComplete(SettingsFileDifference.MissingSettings, _targetContainsInitialValues, sidDocument);
            SettingsFile.UpdatePartialFlag(!allMissingSettingsHaveBeenAdded, originalLoadMessage, showLoadMessageAsWarning);

            // Succeeds when nothing is missing; otherwise it fails only when partial settings and
            // initial values are both allowed and the original was not partial, e.g. missing
            // settings with flags true, true, false return false.
            return !HasMissingTargetSettings || (!_targetAllowsPartialSettings || !_targetContainsInitialValues || _originalSettingsIsPartial);
        }

        public SettingsFile AddMissingSettingsWithInitialValues(string originalLoadMessage, bool showLoadMessageAsWarning, ISidDocument sidDocument)
        {
            // Every missing setting gets its initial value, so the file is always marked not
            // partial and the same instance is returned.
            SettingsFile.AddSettingsWithInitialValues(SettingsFileDifference.MissingSettings, sidDocument);

            SettingsFile.UpdatePartialFlag(false, originalLoadMessage, showLoadMessageAsWarning);

            return SettingsFile;
        }

        public void WriteWarningsAndErrors(IUserMessages userMessages)
        {
            foreach (var extraSourceSetting in SettingsFileDifference.UnmatchedOtherSettings.Select(setting => setting.Descriptor))
            {
                userMessages.AddWarning(string.Format(ExtraSourceSettingMessage, DisplayName(extraSourceSetting)));
            }

            foreach (var dataTypeDifference in SettingsFileDifference.DataTypeDifferences)
            {
                var errorMessage = "Error writing settings value " + DisplayName(dataTypeDifference.Key) + ":" + dataTypeDifference.Value;
                // Type mismatches become warnings instead of errors when the target accepts
                // partial settings or initial values; in every case they are also traced.
                if (_targetAllowsPartialSettings || _targetContainsInitialValues)
                {
                    userMessages.AddWarning(errorMessage);
                }
                else
                {
                    userMessages.AddError(errorMessage);
                }

                Trace.WriteLine(errorMessage);
            }

            // A target that allows partial settings reports no missing settings at all.
            if (_targetAllowsPartialSettings) { return; }

            foreach (var notFoundTargetSetting in SettingsFileDifference.UnmatchedReferenceSettings.Select(setting => setting.Descriptor))
            {
                var message = string.Format(MissingTargetMessage, DisplayName(notFoundTargetSetting));
                if (!_targetAllowsPartialSettings)
                {
                    // With initial values the missing setting is a warning noting the fallback;
                    // without them it is an error.
                    if (_targetContainsInitialValues)
                    {
                        var messageAndUseInitialValue = message + NotifyInitialValuesUsedMessage;
                        userMessages.AddWarning(messageAndUseInitialValue);
                    }
                    else
                    {
                        userMessages.AddError(message);
                    }
                }
            }
        }

        private string DisplayName(IParameterDescriptor settingDescriptor)
        {
            // Hidden settings are named by a fixed marker so their names never reach user
            // messages.
            return settingDescriptor.IsHidden ? HiddenParamString : settingDescriptor.Name.DisplayName;
        }
    }
}
