/*
 * Collects the result of comparing an other file against a reference file. It tracks settings
 * found only on either side, settings that failed with an exception (keyed to its message), and
 * per-setting value differences. SettingsMap pairs can resolve and unresolve name mismatches,
 * which moves both sides out of or back into the unmatched lists. Export renders value differences
 * sorted by name, then all unmatched settings sorted by name, into one HTML report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public class SettingsFileDifference
    {
        public SettingsFileDifference(string otherFileName, string referenceFileName)
        {
            OtherFileName = otherFileName;
            UnmatchedOtherSettings = new List<NameDifference>();
            ReferenceFileName = referenceFileName;
            UnmatchedReferenceSettings = new List<NameDifference>();
            DataTypeDifferences = new Dictionary<IParameterDescriptor, string>();
            ValueDifferences = new List<IValueDifference>();
        }

        public bool HasUnmatchedReferenceSettings
        {
            // Data type differences count as unmatched here, so a setting whose value failed is
            // treated as missing from the target.
            get { return EnumerableExtensions.Count(UnmatchedReferenceSettings) > 0 || DataTypeDifferences.Count > 0; }
        }

        public string OtherFileName { get; }

        public string ReferenceFileName { get; }

        public IList<NameDifference> UnmatchedOtherSettings { get; }

        public IList<NameDifference> UnmatchedReferenceSettings { get; }

        public IDictionary<IParameterDescriptor, string> DataTypeDifferences { get; }

        public IEnumerable<IParameterDescriptor> MissingSettings
        {
            // Union drops repeats, so a descriptor that is both unmatched and in the data type
            // differences appears once; e.g. unmatched {A, B} and differences {B} give {A, B}.
            get { return UnmatchedReferenceSettings.Select(setting => setting.Descriptor).Union(DataTypeDifferences.Keys); }
        }

        public IList<IValueDifference> ValueDifferences { get; private set; }

        private IEnumerable<IValueDifference> _sortedValueDifferences;
        public IEnumerable<IValueDifference> SortedValueDifferences
        {
            get
            {
                if (_sortedValueDifferences == null)
                {
                    // The query is built once per list and stays lazy. It sorts on each enumeration
                    // over the list instance present when it was built.
                    _sortedValueDifferences = ValueDifferences.OrderBy(difference => difference.Name);
                }
                return _sortedValueDifferences;
            }
        }

        public void AddOtherSettingDifference(IParameterDescriptor otherSetting, TextValue value)
        {
            // Other-only settings record the reference file name, and reference-only settings
            // below record the other file name, so each entry names the opposite file.
            UnmatchedOtherSettings.Add(new NameDifference(otherSetting, value, ReferenceFileName));
        }

        public void AddOtherSettingDifferences(IEnumerable<NameDifference> otherSettingsNameDifferences)
        {
            foreach (var param in otherSettingsNameDifferences)
            {
                UnmatchedOtherSettings.Add(param);
            }
        }

        public void AddReferenceSettingDifference(IParameterDescriptor referenceSetting, ISidDocument referenceSidDocument, TextValue value)
        {
            UnmatchedReferenceSettings.Add(new NameDifference(referenceSetting, value, OtherFileName));
        }

        public void AddReferenceSettingDifferences(IEnumerable<NameDifference> referenceSettingsNameDifferences)
        {
            foreach (var param in referenceSettingsNameDifferences)
            {
                UnmatchedReferenceSettings.Add(param);
            }
        }

        public void AddDataTypeDifference(IParameterDescriptor sourceSetting, Exception ex)
        {
            // Dictionary.Add throws ArgumentException if the same descriptor is added twice; only
            // the exception message is kept.
            DataTypeDifferences.Add(sourceSetting, ex.Message);
        }

        public void AddValueDifferences(IList<IValueDifference> valueDifferences)
        {
            // Replacing the list must reset the cache, or SortedValueDifferences would keep
            // enumerating the old list.
            ValueDifferences = valueDifferences;
            _sortedValueDifferences = null;
        }

        public void ResolveNameDifference(SettingsMap mappedDifference)
        {
            // Removal is by reference, since NameDifference does not override Equals, so these
            // must be the same instances held in the lists.
            UnmatchedOtherSettings.Remove(mappedDifference.SourceSettingNameDifference);
            UnmatchedReferenceSettings.Remove(mappedDifference.TargetSettingNameDifference);
        }

        public void UnresolveNameDifference(SettingsMap mappedDifference)
        {
            // Entries are appended, not restored to their old positions; export order comes from
            // sorting by name anyway.
            UnmatchedOtherSettings.Add(mappedDifference.SourceSettingNameDifference);
            UnmatchedReferenceSettings.Add(mappedDifference.TargetSettingNameDifference);
        }

        public void Export(string fileName, string numberFormat)
        {
            try
            {
                // The formatter is given the value difference count and the total unmatched count
                // on both sides before any rows are rendered.
                HtmlSettingsFileDifferenceFormatter formatter = new HtmlSettingsFileDifferenceFormatter(fileName, numberFormat, EnumerableExtensions.Count(ValueDifferences), ReferenceFileName, OtherFileName,
                    UnmatchedReferenceSettings.Count + UnmatchedOtherSettings.Count);

                foreach (var valueDifference in SortedValueDifferences)
                {
                    valueDifference.Export(formatter, CultureInfo.CurrentCulture);
                }

                // Union drops an entry present in both lists only if it is the same instance; the
                // combined list is ordered by masked name.
                foreach (var differenceItem in UnmatchedOtherSettings.Union(UnmatchedReferenceSettings).OrderBy(difference => difference.Name))
                {
                    differenceItem.Export(formatter);
                }

                // Close runs only after all rows have rendered; on failure the catch below traces
                // and rethrows.
                formatter.Close();
            }
            catch (Exception ex)
            {
                // Any export failure is traced and passed on to the caller.
                Trace.WriteLine("Error exporting settings file differences : " + ex.Message);
                throw;
            }
        }
    }
}
