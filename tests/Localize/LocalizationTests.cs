/*
 * Exercises the static localization provider: where translated text comes from for each culture,
 * when the add-in counts as assigned, and how enumerations, event status constants and function
 * confirmation messages are translated only once localization indices are given to them. SetUp
 * points the provider at an add-in folder and a tool's resources folder, then loads them. TearDown
 * resets the shared static state, so every test starts from the same state.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests.Sid;

namespace Obtanix.Tests.Localize
{
    public class LocalizationTests
    {
        private static readonly string DataPath = Path.Combine(TestContext.CurrentContext.TestDirectory, "Localize", "Data");

        /// <summary>
        /// The parameter name split into its parts, used as the path of its localization indices.
        /// </summary>
        private static readonly string[] PumpSpeed = new ParameterName("Pump.Speed").AsArray;

        /// <summary>
        /// As the ToolKit does: the add-in folder at start, the tool's resources folder when a tool
        /// opens.
        /// </summary>
        [SetUp]
        public void OpenTool()
        {
            LocalizationProvider.LocalizationAddInFolderPath = Path.Combine(DataPath, "AddIn");
            // The tool's resources folder sits beside the tool file, named with ".Resources"
            // appended to the tool's file name.
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(Path.Combine(DataPath, "Pump.wtool") + ".Resources");
            // Called after both folders are set, so the resource set is loaded from both.
            LocalizationProvider.UpdateResourceSet();
        }

        [TearDown]
        public void CloseTool()
        {
            // Clear drops the tool's resources. The add-in path and culture are reset as well, so
            // no translation carries over into the next test.
            LocalizationProvider.Clear();
            LocalizationProvider.LocalizationAddInFolderPath = null;
            LocalizationProvider.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Test]
        public void TextComesFromTheMostSpecificTranslationElseTheDefault()
        {
            // A localized string carries its default text and an index built from the name parts
            // and that text. Translation goes through the index.
            var speed = new LocalizedString("Speed", LocalizationProvider.GetLocalizationIndex(PumpSpeed, "Speed"));
            var saved = new LocalizedString("Save?", LocalizationProvider.GetLocalizationIndex(new[] { "SaveValues" }, "Save?"));
            var units = new LocalizedString("rpm", LocalizationProvider.GetLocalizationIndex(PumpSpeed, "rpm"));
            Assert.IsTrue(LocalizationProvider.AddInAssigned);
            // The resource locales are the cultures of the tool's files, de and de-AT. The
            // add-in's files are not among them.
            CollectionAssert.AreEquivalent(new[] { "de", "de-AT" }, System.Array.ConvertAll(LocalizationProvider.ResourceLocales, c => c.Name));

            var changes = new List<CultureInfo>();
            LocalizationProvider.CurrentCultureChanged += changes.Add;
            try
            {
                Assert.AreEqual("Speed", speed.ToString());

                // The tool's de-AT file wins over its de file, which wins over the add-in's.
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-AT");
                Assert.AreEqual("Tourenzahl", speed.ToString());
                Assert.AreEqual("Speichern?", saved.ToString());
                // The units have no translation anywhere, so the default text stays.
                Assert.AreEqual("rpm", units.ToString());
                // A localized string made without an index is never translated, even in a culture
                // that has the text.
                Assert.AreEqual("Speed", new LocalizedString("Speed").ToString());

                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                // No de-DE file exists, so lookup falls back to the tool's de file.
                Assert.AreEqual("Drehzahl", speed.ToString());

                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
                Assert.AreEqual("Speed", speed.ToString());
                // The change event fires once for each culture set, in the order they were set.
                CollectionAssert.AreEqual(new[] { "de-AT", "de-DE", "fr-FR" }, changes.ConvertAll(c => c.Name));

                // Closing the tool keeps only the add-in's translations.
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de");
                LocalizationProvider.Clear();
                // With the tool's files cleared, the add-in's de translation is the only one left.
                Assert.AreEqual("Geschwindigkeit", speed.ToString());
                Assert.IsFalse(LocalizationProvider.ResourceLocalesAvailable);
            }
            finally
            {
                // The handler is removed in finally because the event is static. A handler left
                // behind would keep receiving later tests' culture changes.
                LocalizationProvider.CurrentCultureChanged -= changes.Add;
            }
        }

        [Test]
        public void AddInIsAssignedWhileItsFolderExists()
        {
            var changes = new List<bool>();
            LocalizationProvider.LocalizationAddInChanged += changes.Add;
            try
            {
                LocalizationProvider.LocalizationAddInFolderPath = Path.Combine(DataPath, "Missing");
                LocalizationProvider.LocalizationAddInFolderPath = Path.Combine(DataPath, "AddIn");
                Assert.IsTrue(LocalizationProvider.AddInAssigned);
                // The missing folder raises the event with false, and the existing folder then
                // raises it with true.
                CollectionAssert.AreEqual(new[] { false, true }, changes);
            }
            finally
            {
                LocalizationProvider.LocalizationAddInChanged -= changes.Add;
            }
        }

        [Test]
        public void EnumerationShowsTranslatedElementsAndKeepsItsKeysInToolFiles()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                ParameterDescriptor mode = SidDocumentTests.Parameter(sid, "Pump.Mode");
                // A parameter without enumeration elements gets the shared null enumeration.
                Assert.AreSame(LocalizedEnumeration.NullLocalizedEnumeration, LocalizedEnumeration.Get(null, SidDocumentTests.Parameter(sid, "Pump.Speed")));

                LocalizedEnumeration enumeration = LocalizedEnumeration.Get(null, mode);
                int changes = 0;
                enumeration.Changed += sender => changes++;
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-AT");
                // Until indices are assigned, the display string is the element's own text, even
                // in de-AT.
                Assert.AreEqual("Auto", enumeration.GetDisplayString("Auto"));

                enumeration.AssignLocalizationIndices();
                // Assigning the indices raises Changed once.
                Assert.AreEqual(1, changes);
                // Asking again for the same descriptor with the existing enumeration returns that
                // enumeration unchanged.
                Assert.AreSame(enumeration, LocalizedEnumeration.Get(enumeration, mode));
                Assert.AreEqual("Automatik", enumeration.GetDisplayString("Auto"));
                // An empty translation is none; a value no element names is shown as it is.
                Assert.AreEqual("Off", enumeration.GetDisplayString("Off"));
                Assert.AreEqual("7", enumeration.GetDisplayValue("7"));
                // For a known value, GetDisplayValue returns the element object itself, and its
                // ToString gives the translated text.
                Assert.AreEqual(enumeration.Elements[2], enumeration.GetDisplayValue("Auto"));
                Assert.AreEqual("Automatik", enumeration.GetDisplayValue("Auto").ToString());

                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, enumeration);
                stream.Position = 0;
                // A binary serialization round trip keeps the assigned indices, so the copy still
                // translates.
                var loaded = (LocalizedEnumeration)new BinaryFormatter().Deserialize(stream);
                Assert.AreEqual("Automatik", loaded.GetDisplayString("Auto"));
                var indices = new List<string>();
                loaded.AddLocalizationIndicesTo(indices);
                // One index for each of the three elements.
                CollectionAssert.AreEquivalent(new[] { "Mode:Off", "Mode:Manual", "Mode:Auto" }, indices);

                enumeration.ClearLocalizationIndicies();
                Assert.AreEqual("Auto", enumeration.GetDisplayString("Auto"));
                // Clearing the indices reverts to untranslated text and raises Changed a second
                // time.
                Assert.AreEqual(2, changes);
            }
        }

        [Test]
        public void EventConstantsAndConfirmationMessagesAreTranslatedOnceKeyed()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            {
                var alarms = (EventStatusDescriptor)sid.EventStatusDescriptors[new ParameterName("Pump.Alarms")];
                var constants = new LocalizedEventStatusConstantString(alarms, alarms.Attributes[1]);
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                // Before indices are assigned, constant 7 keeps the text it was given.
                Assert.AreEqual("Overpressure", constants.GetLocalizedText(7, new TextValue("Overpressure")).AsString());

                constants.AssignLocalizationIndices();
                Assert.AreEqual("Überdruck", constants.GetLocalizedText(7, new TextValue("Overpressure")).AsString());
                // Constant 8 has no translation, so its given text comes back.
                Assert.AreEqual("Leak", constants.GetLocalizedText(8, new TextValue("Leak")).AsString());

                var save = (FunctionDescriptor)sid.FunctionDescriptors[new ParameterName("SaveValues")];
                var message = LocalizedFunctionConfirmationMessage.Get(null, save);
                Assert.AreEqual("Save?", message.ToString());
                // A new message built from the old one plus an index is needed for translation.
                // Get with that message and the same descriptor returns it as it is.
                message = new LocalizedFunctionConfirmationMessage(message, LocalizationProvider.GetLocalizationIndex(message.Name.AsArray, message.DefaultText));
                Assert.AreSame(message, LocalizedFunctionConfirmationMessage.Get(message, save));
                Assert.AreEqual("Speichern?", message.ToString());
                // Copying with only the message drops the index, so the copy shows the default
                // text.
                Assert.AreEqual("Save?", new LocalizedFunctionConfirmationMessage(message).ToString());
            }
        }
    }
}
