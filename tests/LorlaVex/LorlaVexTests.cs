/*
 * Runs LorlaVex.exe as a mono process in a fresh temporary folder holding copies of tdb.xml and
 * elf.xml. The tests check its exit code, its standard output and error, and the tdb.updated.xml
 * it writes. One test drives CommandLineParser directly, without a process.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LorlaVex;
using NUnit.Framework;

namespace Obtanix.Tests.LorlaVex
{
    /// <summary>
    /// Runs LorlaVex.exe under mono, as users start it, on the files in Data/.
    /// </summary>
    [TestFixture]
    public class LorlaVexTests
    {
        /// <summary>
        /// Created for each test by SetUp and deleted with its contents by TearDown.
        /// </summary>
        private string workFolder;

        [SetUp]
        public void SetUp()
        {
            // A random folder name keeps runs apart, and copying the inputs keeps the Data files
            // unchanged.
            workFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(workFolder);
            foreach (string file in new[] { "tdb.xml", "elf.xml" })
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "LorlaVex", "Data", file), Path.Combine(workFolder, file));
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(workFolder, true);
        }

        [Test]
        public void UpdatesTdbWithAddressesFromElf()
        {
            string output, errors;
            // Two InitialisedRAM switches pair each RAM section with its ROM image, one written
            // with "=" and one with a space.
            int exitCode = Run("-i tdb.xml -e elf.xml -InitialisedRAM=.data .data_rom -InitialisedRAM .sdata .sdata_rom", out output, out errors);

            // Standard error becomes the assertion message, so a failed run shows why.
            Assert.AreEqual(0, exitCode, errors);
            // Maps each VarDec name to its online and offline addresses.
            var addresses = XDocument.Load(Path.Combine(workFolder, "tdb.updated.xml")).Descendants("VarDec")
                .ToDictionary(v => (string)v.Attribute("Name"), v => new[] { (uint)v.Attribute("OnlineAddress"), (uint)v.Attribute("OfflineAddress") });
            var expected = new Dictionary<string, uint[]>
            {
                // .data (8192..8447) lies 4096 above its image, .sdata 4096 below.
                { "gain", new uint[] { 8192, 4096 } },
                { "state", new uint[] { 8200, 0 } },               // Storage N: no offline address
                { "cal_ki", new uint[] { 8224, 4128 } },           // 8208 + gains 4 + MODE_B 1 * 8 + ki 4
                { "cal_bad", new uint[] { 0, 0 } },
                { "table2", new uint[] { 8260, 4164 } },           // 8256 + 2 * (8 bytes / 4)
                { "table2_copy", new uint[] { 8260, 4164 } },
                { "count", new uint[] { 8240, 4144 } },            // static: its own address, not the symbol's
                { "limit", new uint[] { 8447, 4351 } },            // last byte of .data
                { "scale", new uint[] { 12292, 16388 } },
                { "missing", new uint[] { 0, 0 } },
            };
            // Dictionary equivalence compares name and address pairs regardless of order.
            CollectionAssert.AreEquivalent(expected, addresses);
            StringAssert.Contains("Enumeration MODE_X could not be found", output);
            StringAssert.Contains("VarDec missing not found in ELF", output);
            StringAssert.Contains("Found 2 vardecs with errors", output);
            // 0x00002044 is 8260, the online address both table entries got. The shared address is
            // only reported, and both entries keep it.
            StringAssert.Contains("Vardecs table2_copy and table2 share the same address of 0x00002044", output);
        }

        [Test]
        public void AnIndexIntoASymbolWithoutTypesIsReportedAndNotGivenTheArraysStart()
        {
            string tdbPath = Path.Combine(workFolder, "tdb.xml");
            XDocument tdb = XDocument.Load(tdbPath);
            // The new VarDec indexes into gain, which has no type information. It must not be
            // given gain's own start address.
            tdb.Root.Element("VarDecs").Add(new XElement("VarDec", new XAttribute("Name", "gain3"), new XAttribute("Struct", "gain[3]"),
                                                         new XAttribute("Access", "rw"), new XAttribute("Storage", "Y")));
            tdb.Save(tdbPath);
            string output, errors;
            int exitCode = Run("-i tdb.xml -e elf.xml -InitialisedRAM=.data .data_rom -InitialisedRAM .sdata .sdata_rom", out output, out errors);

            Assert.AreEqual(0, exitCode, errors);
            XElement gain3 = XDocument.Load(Path.Combine(workFolder, "tdb.updated.xml")).Descendants("VarDec").Single(v => (string)v.Attribute("Name") == "gain3");
            Assert.AreEqual(0u, (uint)gain3.Attribute("OnlineAddress"));
            StringAssert.Contains("VarDec gain3 not found in ELF//CompilationUnit//Variable[@Name = 'gain']", output);
            // The extra bad VarDec raises the error count from 2 to 3.
            StringAssert.Contains("Found 3 vardecs with errors", output);
        }

        [Test]
        public void SectionsOfDifferentSizesStopTheRun()
        {
            string output, errors;
            // Pairing .data with .bss, whose sizes differ, ends the run with exit code 1 before
            // any output file is written.
            int exitCode = Run("-i tdb.xml -e elf.xml -InitialisedRAM .data .bss", out output, out errors);

            Assert.AreEqual(1, exitCode);
            StringAssert.Contains("ERROR: Elf Document Sections sizes are different between .bss and .data.", errors);
            Assert.IsFalse(File.Exists(Path.Combine(workFolder, "tdb.updated.xml")));
        }

        [Test]
        public void MissingInputFileExitsWithError()
        {
            string output, errors;
            int exitCode = Run("-i absent.xml -e elf.xml", out output, out errors);

            Assert.AreEqual(1, exitCode);
            StringAssert.Contains("ERROR: absent.xml does not exist.", errors);
        }

        [Test]
        public void ParserHandsEachSwitchItsValues()
        {
            var calls = new List<string>();
            // The first token is the quoted program path. -I and -Ram match "i" and "RAM" only
            // because the parser is case-insensitive. -x has no handler and is skipped, and -e is
            // followed directly by another switch.
            var parser = new CommandLineParser("\"/opt/my tools/LorlaVex.exe\" -I \"my \\\"file\\\".xml\" -x 1 -e -Ram a b -ram c");
            parser.CaseInsensitive = true;
            parser.AddSwitch("i", (string name, string value) => calls.Add(name + ":" + value));
            parser.AddSwitch("e", (string name, string value) => calls.Add(name + ":" + (value ?? "null")));
            parser.AddSwitch("RAM", (string name, string[] values) => calls.Add(name + ":" + string.Join(",", values)));

            parser.Parse();

            // Quotes around the value are removed but escaped inner quotes stay, -e gets null, and
            // each -RAM occurrence calls the handler separately with its own values.
            CollectionAssert.AreEqual(new[] { "i:my \"file\".xml", "e:null", "RAM:a,b", "RAM:c" }, calls);
        }

        private int Run(string arguments, out string output, out string errors)
        {
            // The exe path is quoted because the test directory may contain spaces. The working
            // directory makes the relative file names resolve in the work folder.
            string exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "LorlaVex.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                WorkingDirectory = workFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end.
                // The process cannot then block on a full error pipe while the test waits on
                // output.
                var errorText = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                errors = errorText.Result;
                return process.ExitCode;
            }
        }
    }
}
