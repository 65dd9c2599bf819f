/*
 * Loads the sample application XML and saves it to a temp file, then loads that copy, so every
 * check covers what survived saving. The checks cover the version, data store entries looked up by
 * name, declarations looked up by ref, and unknown elements and attributes, which must be kept.
 * The file is then overwritten with two declarations that share one ref, which Load must refuse
 * with InvalidOperationException.
 */
using System;
using System.IO;
using cyrerel;
using NUnit.Framework;

namespace Obtanix.Tests.Cyrerel
{
    /// <summary>
    /// An application definition file read, written and read again through cyrerel.Document.
    /// </summary>
    public class DocumentTests
    {
        [Test]
        public void AnApplicationFileSavesAndLoadsAgainAndADuplicateNameIsRefused()
        {
            string saved = Path.GetTempFileName();
            try
            {
                Document.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "cyrerel", "Data", "Application.xml")).Save(saved);
                Document document = Document.Load(saved);
                Assert.AreEqual("1.2.0", document.Version);
                Assert.AreEqual("EEPROM", document.DataStoreDictionary["Speed"].MemoryType);
                Assert.AreEqual("1500", document.DataStoreDictionary["Speed"].Default);
                Assert.IsInstanceOf<VarDec>(document.DataStoreVarDecDictionary["Speed"]);
                Assert.AreEqual("Counter", document.DataStoreVarDecDictionary["Hours"].Model);
                Assert.AreEqual("Notes", document.UnknownElements[0].Name);
                Assert.AreEqual("7", document.UnknownAttributes[0].Value);

                File.WriteAllText(saved, "<Application><VarDecs><VarDec ref=\"Speed\" /><VarDec ref=\"Speed\" /></VarDecs></Application>");
                Assert.Throws<InvalidOperationException>(() => Document.Load(saved));
            }
            finally
            {
                // The temp file is deleted even when an assertion throws.
                File.Delete(saved);
            }
        }
    }
}
