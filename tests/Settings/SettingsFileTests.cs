/*
 * Tests of settings files built from a SID. One test round-trips values of several parameter kinds
 * through save and reopen, and one checks that text which is no settings file fails to read. One
 * exports the difference between two files to HTML and inspects the markup, and two drive
 * ConvertSettingsProcedure, with and without a conversion library in the folder it searches. SetUp
 * gives each test a fresh temporary folder, and TearDown deletes it. The types at the end supply
 * the conversion library, a collector of user messages and an ISynchronizeInvoke that runs
 * delegates on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests.Sid;
using static Obtanix.Tests.DataAccess.Engine;

namespace Obtanix.Tests.Settings
{
    /// <summary>
    /// Settings files made from a SID: saved and opened again, compared into the HTML report,
    /// converted to another SID by a conversion library.
    /// </summary>
    public class SettingsFileTests
    {
        /// <summary>
        /// Named by a new Guid under the temp path, so each test writes into an empty folder of its
        /// own.
        /// </summary>
        private string _folder;

        [SetUp]
        public void CreateFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void DeleteFolder()
        {
            // Recursive, so it also removes what the test wrote there: saved files, their backups
            // and reports.
            Directory.Delete(_folder, true);
        }

        private static void Save(SettingsFile file)
        {
            string failure = null;
            // Success is a no-op; only the failure reason is kept, so a reported failure makes the
            // test fail.
            file.Save(() => { }, reason => failure = reason, null);
            Assert.IsNull(failure);
        }

        private static string Value(SettingsFile file, string name) => file.Parameter(Name(name)).TextValue.AsString();

        [Test]
        public void AFileMadeFromItsSidKeepsItsValuesOfEveryKindWhenSavedAndOpened()
        {
            string path = Path.Combine(_folder, "Pump.wset");
            using (SidDocument sid = SidDocumentTests.Open())
            {
                var file = new SettingsFile(sid) { FilePath = path, Notes = "Commissioning" };
                file.Parameter(Name("Pump.Speed")).WriteValue(new TextValue("2000"), null);
                file.Parameter(Name("Pump.Mode")).WriteValue(new TextValue("Manual"), null);
                // Writes a single value, at index 1 of the table's output array.
                file.GetTableParameter(Name("Pump.Curve")).OutputArray.WriteValues(1, new[] { new TextValue("15") }, null);
                ILogicManagerParameter interlock = file.GetLogicManagerParameter(Name("Pump.Interlock"));
                interlock.Value = new LogicManagerValue((LogicManagerValue)interlock.Value, interlock.Descriptor, 0, 300u);
                StructureParameter ramp = file.GetStructureParameter(Name("Pump.RampUp"));
                // The structure's value is parsed from one space-separated text by its own data
                // type.
                ramp.WriteValue(ramp.Descriptor.DataType.CreateValue("4.5 False"), null);
                Save(file);
                // Saving a second time finds the file already there; the check for the ".backup"
                // file at the end depends on that existing file.
                Save(file);

                var opened = new SettingsFile(path);
                // The specification and version are checked before Read, so they are available
                // from the file before its values are read.
                Assert.AreEqual("Pump Control Version-3", opened.SidSpecification);
                Assert.IsTrue(SettingsFile.IsSupportedVersion(opened.Version));
                opened.Read();
                Assert.AreEqual("2000", Value(opened, "Pump.Speed"));
                Assert.AreEqual("Commissioning", opened.Notes);
                // Compared with the in-memory file it was saved from, no value may differ.
                Assert.IsEmpty(opened.GetParameterValueDifferences(file));
                Assert.IsTrue(opened.IsCompatibleWith(file));
                Assert.IsTrue(opened.IsCompatibleWith(sid));
                Assert.IsTrue(File.Exists(path + ".backup"));
            }
        }

        [Test]
        public void AFileThatIsNoSettingsFileFailsToOpen()
        {
            string path = Path.Combine(_folder, "Notes.wset");
            File.WriteAllText(path, "not a settings file");
            // Catch accepts an exception of any type, from the constructor or from Read.
            Assert.Catch(() => new SettingsFile(path).Read());
        }

        [Test]
        public void TwoFilesAreComparedIntoTheHtmlReport()
        {
            using (SidDocument sid = OpenSid())
            {
                var reference = new SettingsFile(sid) { FilePath = "Reference.wset" };
                var other = new SettingsFile(sid) { FilePath = "Other.wset" };
                // Speed differs from the reference's 1500, Label is missing from the other file
                // and Trip from the reference; the last two are counted as name differences.
                other.Parameter(Name("Pump.Speed")).WriteValue(new TextValue("2500"), null);
                other.RemoveSetting(Name("Pump.Label"));
                reference.RemoveSetting(Name("Pump.Trip"));
                string report = Path.Combine(_folder, "Differences.html");

                // Export's second argument is passed as null.
                other.GetDifference(reference).Export(report, null);

                string html = File.ReadAllText(report);
                StringAssert.Contains("Value Differences (2)", html);
                StringAssert.Contains("Name Differences (2)", html);
                // The reference file's value comes first, in the first value column.
                int speed = html.IndexOf(">Pump.Speed<");
                Assert.That(speed, Is.GreaterThan(0).And.LessThan(html.IndexOf(">1500<")));
                Assert.That(html.IndexOf(">1500<"), Is.LessThan(html.IndexOf(">2500<")));
                // Line breaks and tabs are stripped so the match does not depend on how the report
                // is indented.
                StringAssert.Contains(">Pump.Label</td><td width=\"200\" class=\"Name\">Other.wset<", html.Replace("\n", "").Replace("\t", "").Replace("\r", ""));
                // A report that can't be written is a failure the caller sees.
                Assert.Throws<DirectoryNotFoundException>(() => other.GetDifference(reference).Export(Path.Combine(_folder, "Missing", "Differences.html"), null));
            }
        }

        [Test]
        public void AFileIsConvertedToAnotherSidWithItsMessages()
        {
            // The test assembly holds EngineConversion, so the copy gives the procedure a library
            // to load. The invalid Readme.dll beside it must not make the conversion fail or add
            // an error.
            File.Copy(typeof(EngineConversion).Assembly.Location, Path.Combine(_folder, "Conversions.dll"));
            File.WriteAllText(Path.Combine(_folder, "Readme.dll"), "not an assembly");
            using (SidDocument source = OpenSid())
            using (var target = new SidDocument(Path.Combine(TestContext.CurrentContext.TestDirectory, "Settings", "Data", "Engine2.sid")))
            {
                var file = new SettingsFile(source) { FilePath = "Engine.wset" };
                file.Parameter(Name("Pump.Speed")).WriteValue(new TextValue("2000"), null);
                file.Parameter(Name("Pump.Limit")).WriteValue(new TextValue("12"), null);
                SettingsFile converted = null;
                string failure = null;
                // Set by either callback; WaitOne bounds the wait at ten seconds.
                var done = new ManualResetEvent(false);
                var messages = new Messages();
                var procedure = new ConvertSettingsProcedure(file, _folder, null, target, result => { converted = result; done.Set(); },
                                                             reason => { failure = reason; done.Set(); }, new Inline());
                // Conversion starts as soon as the procedure reports it is ready, with the
                // collector that the assertions below read.
                procedure.ReadyToConvert += message => procedure.ConvertSettings(messages);

                procedure.Start();

                Assert.IsTrue(done.WaitOne(10000));
                Assert.IsNull(failure);
                Assert.AreEqual("Engine Test-2", converted.SidSpecification);
                Assert.AreEqual("2000", Value(converted, "Pump.SetSpeed"));
                Assert.AreEqual("12", Value(converted, "Pump.Limit"));
                // The converted file holds 3 here even though writing Label produced the warning
                // checked below.
                Assert.AreEqual("3", Value(converted, "Pump.Label"));
                Assert.AreEqual("7", Value(converted, "Pump.Extra"));
                CollectionAssert.Contains(messages.Warnings, "Speed renamed");
                CollectionAssert.Contains(messages.Warnings, "Setting Pump.Speed was ignored because it doesn't exist in the device application.");
                CollectionAssert.Contains(messages.Warnings, "Setting Pump.Extra is missing. Initial value from the application was used.");
                Assert.IsTrue(messages.Warnings.Exists(warning => warning.StartsWith("Error writing settings value Pump.Label:")));
                // Every problem of this conversion is reported as a warning; none is an error.
                Assert.AreEqual(0, messages.ErrorCount);
            }
        }

        [Test]
        public void WithoutAConversionLibraryTheDifferenceIsLeftToTheUser()
        {
            using (SidDocument source = OpenSid())
            using (var target = new SidDocument(Path.Combine(TestContext.CurrentContext.TestDirectory, "Settings", "Data", "Engine2.sid")))
            {
                string mismatch = null;
                // This test's folder holds no library, so no conversion is offered for the source
                // specification.
                var procedure = new ConvertSettingsProcedure(new SettingsFile(source), _folder, null, target, result => { }, reason => { }, new Inline());
                procedure.SpecificationMismatch += message => mismatch = message;
                procedure.Start();
                // The mismatch message names the source file's specification.
                StringAssert.Contains("Engine Test-1", mismatch);
            }
        }
    }

    /// <summary>
    /// A conversion library: Engine Test-1 settings to Engine Test-2, where Pump.Speed is named
    /// Pump.SetSpeed.
    /// </summary>
    public class EngineConversion : ISettingsConversionLibrary2
    {
        /// <summary>
        /// The target specification, which the converted file reports as its SidSpecification.
        /// </summary>
        public string Specification => "Engine Test-2";

        public bool CanConvertFrom(string sourceSpecification) => sourceSpecification == "Engine Test-1";

        public void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages messages)
        {
            // Only the renamed setting is added; Pump.Speed has no counterpart in the target,
            // which gives the "ignored" warning the conversion test expects.
            settings.AddTargetBasicSetting("Pump.SetSpeed", settings.SourceBasicSetting("Pump.Speed").Value);
            messages.AddWarning("Speed renamed");
        }
    }

    internal class Messages : IUserMessages
    {
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public void AddError(string message) => Errors.Add(message);
        public void AddWarning(string message) => Warnings.Add(message);
        /// <summary>
        /// True when either list has an entry.
        /// </summary>
        public bool ContainsMessages => Warnings.Count + Errors.Count > 0;
        public int ErrorCount => Errors.Count;
    }

    /// <summary>
    /// Runs what it is given at once, on the calling thread.
    /// </summary>
    internal class Inline : ISynchronizeInvoke
    {
        public bool InvokeRequired => false;
        /// <summary>
        /// The delegate has already run when this returns, so there is no result object and
        /// EndInvoke returns null.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args) { method.DynamicInvoke(args); return null; }
        public object EndInvoke(IAsyncResult result) => null;
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }
}
