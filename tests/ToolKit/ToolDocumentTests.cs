/*
 * Builds a tool of three pages over the test SID, writes it with SaveTo and reads it back through
 * ToolDocument.Open, then checks what survives: page Guids and names, controls with their parent
 * links, an image's pixels, tool properties, devices and settings views. The same tool is also
 * sealed together with its SID files by ToolDeploymentUIController and SealedToolDocument, turned
 * into an XML tool specification by ToolSpecificationGenerator, and has a device binding stored in
 * a BindingCache. Each test works in its own temporary folder and on its own open SID document,
 * made in SetUp and released in TearDown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Tests.DataAccess;
using Obtanix.Tests.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolSpecification;
using Obtanix.Utility;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// Tool documents made from the test SID (Sid/Data/Test.sid): saved and opened again as a tool
    /// file, sealed with their SID files, described as a tool specification, and the binding cache
    /// beside them.
    /// </summary>
    public class ToolDocumentTests
    {
        private string _directory;
        private SidDocument _sid;

        [SetUp]
        public void SetUp()
        {
            // A fresh Guid names the folder, so files saved by one test are not seen by another
            // and TearDown can delete the whole folder.
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            _sid = SidDocumentTests.Open();
            // ImageRepository is a singleton kept between tests, so it is emptied before each one
            // rather than carrying images over from an earlier test.
            ImageRepository.Singleton.Clear();
        }

        [TearDown]
        public void TearDown()
        {
            _sid.Dispose();
            // The second argument deletes the folder together with every file the test saved in
            // it.
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// A tool of two pages past the home page: a label on the first, a parameter group on the
        /// second and an image on the home page.
        /// </summary>
        private ToolDocument CreateTool()
        {
            ToolDocument tool = new ToolDocument(_sid);
            OnlineView view = tool.CurrentOnlineView;
            // After this insert the view holds Home, Page1 and Page2, the three pages the first
            // test expects back; the next lines reach them by walking GetNextPage from the home
            // page.
            view.Pages.InsertNewPageAt(2);
            view.Pages.GetNextPage(tool.ToolHomePage).AddChild(new ToolLabelDescriptor { LocalizedText = new LocalizedString("Pump speed"), Location = new Point(10, 20) });
            view.Pages.GetNextPage(view.Pages.GetNextPage(tool.ToolHomePage)).AddChild(new ParameterGroupDescriptor { Title = new LocalizedString("Settings"), Location = new Point(5, 40) });
            // The red pixel at (1, 2) is read back after the round trip to show that the image's
            // content was saved.
            Bitmap logo = new Bitmap(4, 4);
            logo.SetPixel(1, 2, Color.Red);
            tool.ToolHomePage.AddChild(new StaticImageDescriptor { Image = logo });
            tool.ToolProperties.Version = new LocalizedString("2.1");
            tool.ToolProperties.Description = new LocalizedString("Pump service tool");
            return tool;
        }

        private string Save(ToolDocument tool, string fileName)
        {
            // SaveTo receives both the full path and the open stream; the first test shows the
            // document's FileName follows the path last saved to.
            string path = Path.Combine(_directory, fileName);
            // The using block closes the file before the path is returned, so the caller can open
            // it again at once.
            using (Stream stream = File.Create(path))
            {
                tool.SaveTo(path, stream);
            }
            return path;
        }

        [Test]
        public void ToolFromSid_SavedUnderOldProjectName_OpensAndSavesAsToolWithItsPagesControlsAndProperties()
        {
            ToolDocument tool = CreateTool();
            // The Guids are kept so each page can be matched after reopening by identity and
            // order, not by name.
            Guid[] guids = tool.CurrentOnlineView.Pages.Select(page => page.Guid).ToArray();
            // A tool just built counts as changed; the save below clears the flag.
            Assert.That(tool.HasChanged, Is.True);

            string project = Save(tool, "Pump.wprj");
            Assert.That(tool.HasChanged, Is.False);
            // Opening the .wprj file and saving it as .wtool checks that the document reads a file
            // under that extension and that FileName moves to the new path.
            ToolDocument fromProject = ToolDocument.Open(project, "Pump");
            Assert.That(fromProject.FileName, Is.EqualTo(project));
            string toolFile = Save(fromProject, "Pump.wtool");
            Assert.That(fromProject.FileName, Is.EqualTo(toolFile));

            ToolDocument opened = ToolDocument.Open(toolFile, "Pump");
            OnlineView view = opened.CurrentOnlineView;
            Assert.That(opened.OnlineViews, Has.Count.EqualTo(1));
            Assert.That(view.Pages.Select(page => page.Guid), Is.EqualTo(guids));
            Assert.That(view.Pages.Select(page => page.Name.DefaultText), Is.EqualTo(new[] { "Home", "Page1", "Page2" }));
            Assert.That(view.Pages.GetEnumerator().MoveNext(), Is.True);
            // Looking up the first Guid returns the very object exposed as ToolHomePage.
            Assert.That(view.Pages.GetPage(guids[0]), Is.SameAs(opened.ToolHomePage));

            ToolLabelDescriptor label = (ToolLabelDescriptor)view.Pages.GetPage(guids[1]).Children.Single();
            Assert.That(label.LocalizedText.DefaultText, Is.EqualTo("Pump speed"));
            Assert.That(label.Location, Is.EqualTo(new Point(10, 20)));
            // The label's parent link is restored to the page object it sits on.
            Assert.That(label.Parents.Single(), Is.SameAs(view.Pages.GetPage(guids[1])));
            ParameterGroupDescriptor group = (ParameterGroupDescriptor)view.Pages.GetPage(guids[2]).Children.Single();
            Assert.That(group.Title.DefaultText, Is.EqualTo("Settings"));
            StaticImageDescriptor image = opened.ToolHomePage.Children.OfType<StaticImageDescriptor>().Single();
            Assert.That(((Bitmap)image.Image).GetPixel(1, 2).ToArgb(), Is.EqualTo(Color.Red.ToArgb()));

            // The tool's name is the SID's application description, not the file name.
            Assert.That(opened.ToolName.DefaultText, Is.EqualTo(_sid.ApplicationDescription));
            Assert.That(opened.ToolProperties.Version.DefaultText, Is.EqualTo("2.1"));
            Assert.That(opened.ToolProperties.Description.DefaultText, Is.EqualTo("Pump service tool"));
            Assert.That(view.DeviceApplications[0].Name.DefaultName, Is.EqualTo("Device1"));
            Assert.That(view.DeviceApplications[0].Specification, Is.EqualTo(_sid.Specification));
            Assert.That(opened.SettingsViews.Single().Specification, Is.EqualTo(_sid.Specification));
            // A document just opened is not marked changed.
            Assert.That(opened.HasChanged, Is.False);
        }

        [Test]
        public void OpenedTool_NewDeviceReachesEveryViewAndRemovingItTakesItsSettingsEditor()
        {
            ToolDocument tool = CreateTool();
            // A second online view lets the test check that a device added later reaches both
            // views.
            tool.AddOnlineView();
            ToolDocument opened = ToolDocument.Open(Save(tool, "Pump.wtool"), "Pump");

            DeviceName added = opened.AddDevice(_sid);

            Assert.That(added.DefaultName, Is.EqualTo("Device2"));
            // Each of the two views now holds two device applications, and a second settings view
            // is added for the new device; both match the SID's specification.
            Assert.That(opened.OnlineViews.Select(view => view.DeviceApplications.Count), Is.EqualTo(new[] { 2, 2 }));
            Assert.That(opened.SettingsViews, Has.Count.EqualTo(2));
            Assert.That(opened.GetMatchingViews(_sid.Specification), Has.Count.EqualTo(2));
            Assert.That(opened.HasChanged, Is.True);

            // Removing by name takes the device out of every view along with its settings view;
            // after that GetDeviceName returns null for the name.
            opened.RemoveDevice(opened.GetDeviceName("Device2"));

            Assert.That(opened.OnlineViews.Select(view => view.DeviceApplications.Count), Is.EqualTo(new[] { 1, 1 }));
            Assert.That(opened.SettingsViews, Has.Count.EqualTo(1));
            Assert.That(opened.GetDeviceName("Device2"), Is.Null);
        }

        [Test]
        public void ToolFileOfNewerFormat_IsRefused()
        {
            string path = Path.Combine(_directory, "Newer.wtool");
            using (Stream stream = File.Create(path))
            {
                // The file holds only a ToolVersion one above CurrentVersion, so Open must reject
                // it on that version with a SerializationException.
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new ToolDocument.ToolVersion(ToolDocument.CurrentVersion + 1));
            }

            Assert.Throws<SerializationException>(() => ToolDocument.Open(path, "Newer"));
        }

        /// <summary>
        /// The program's SID files, as its SID document provider lists them.
        /// </summary>
        private class SidFiles : ISidDocumentProvider
        {
            /// <summary>
            /// Only GetSidFileProperties returns data; the other members give false, null or an
            /// empty list, so the lookups in the sealed tool test rest on this list alone.
            /// </summary>
            private readonly SidFileProperties[] _files;

            public SidFiles(params SidFileProperties[] files)
            {
                _files = files;
            }

            public bool IsOneAndOnlySidProvider => false;
            public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier) => null;
            public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications) => new List<ISidDocument>();
            public ISidDocument OpenSidDocument(string sidFilePath) => null;
            public SidFileProperties[] GetSidFileProperties() => _files;
        }

        [Test]
        public void SealedTool_HoldsTheToolAndTheSidFilesOfItsDevices_AndServesTheSids()
        {
            // The SID is copied under its identifier's file name so the provider entry below
            // points at a real file.
            string sidFile = Path.Combine(_directory, _sid.Identifier.AsFilename);
            File.Copy(SidDocumentTests.SidPath, sidFile);
            ToolDocument tool = CreateTool();
            Save(tool, "Pump.wtool");
            List<string> missing = new List<string>();
            // The "Other Spec" entry matches no device of the tool, so the sealed file ends up
            // holding a single SID.
            ISidDocumentProvider sidFiles = new SidFiles(
                new SidFileProperties { Specification = "Other Spec", FileName = "Other.sid" },
                new SidFileProperties { Specification = _sid.Specification, FileName = sidFile });
            string sealedFile = Path.Combine(_directory, "Pump" + ToolDeploymentUIController.Extension);
            // FindSidFiles matches each device's specification against the provider's list and
            // adds to missing any it cannot find; Write then stores the tool with the files found.
            ToolDeploymentUIController.Write(sealedFile, tool, ToolDeploymentUIController.FindSidFiles(tool, sidFiles, missing));
            Assert.That(missing, Is.Empty);

            using (SealedToolDocument opened = SealedToolDocument.Open(sealedFile, "Pump"))
            {
                Assert.That(opened.ToolDocument.CurrentOnlineView.Pages.PageCount, Is.EqualTo(3));
                Assert.That(opened.ToolDocument.ToolProperties.Version.DefaultText, Is.EqualTo("2.1"));
                Assert.That(opened.IsOneAndOnlySidProvider, Is.True);
                // Of the two specifications asked for, only the one sealed in yields a document.
                Assert.That(opened.GetFirstCompatibleSidDocuments(new[] { _sid.Specification, "Other Spec" }).Single().Identifier, Is.EqualTo(_sid.Identifier));
                Assert.That(opened.GetSidDocument(_sid.Identifier).Specification, Is.EqualTo(_sid.Specification));
                SidFileProperties properties = opened.GetSidFileProperties().Single();
                Assert.That(properties.Specification, Is.EqualTo(_sid.Specification));
                Assert.That(properties.Location, Does.StartWith("Sealed Tool : "));
            }
            using (Stream stream = File.OpenRead(sealedFile))
            {
                // GetToolProperties reads the properties straight from a stream without opening
                // the document.
                Assert.That(SealedToolDocument.GetToolProperties(stream).Description.DefaultText, Is.EqualTo("Pump service tool"));
            }

            // With an empty provider the tool's one specification is not found and is added to
            // missing, which was empty until now.
            ToolDeploymentUIController.FindSidFiles(tool, new SidFiles(), missing);
            Assert.That(missing, Is.EqualTo(new[] { _sid.Specification }));
        }

        [Test]
        public void SealedTool_RefusesAPlainToolAndAnotherSealedFormatVersion()
        {
            string plainTool = Save(CreateTool(), "Pump.wtool");
            Assert.Throws<ArgumentException>(() => SealedToolDocument.Open(plainTool, "Pump"));

            MemoryStream otherVersion = new MemoryStream();
            // The header carries format type SealedTool with version 2 and is followed by sixteen
            // zero bytes; Open must refuse it on the version with a FormatException whose message
            // says so.
            new FormattedStream(otherVersion, FormattedStream.FormatTypes.SealedTool, 2).Write(new byte[16], 0, 16);
            otherVersion.Position = 0;
            Assert.That(() => SealedToolDocument.Open(otherVersion, "Pump"), Throws.TypeOf<FormatException>().With.Message.Contains("version"));
        }

        [Test]
        public void ToolSpecification_DescribesTheToolViewsPagesAndControls_OfPlainAndSealedTools()
        {
            ToolDocument tool = CreateTool();
            tool.AddOnlineView();
            string toolFile = Save(tool, "Pump.wtool");

            // The generator reads the saved tool from the stream; Generate must run before
            // ToolSpecification is read.
            ToolSpecificationGenerator generator = new ToolSpecificationGenerator(File.OpenRead(toolFile), toolFile);
            generator.Generate();
            XmlDocument specification = generator.ToolSpecification;

            XmlElement root = specification.DocumentElement;
            Assert.That(root.Name, Is.EqualTo("ServiceTool"));
            Assert.That(root.GetAttribute("Version"), Is.EqualTo("2.1"));
            XmlNodeList views = root.SelectNodes("OnlineView");
            Assert.That(views.Count, Is.EqualTo(2));
            Assert.That(views[0].SelectSingleNode("DeviceApplication/@Specification").Value, Is.EqualTo(_sid.Specification));
            // The second online view has two pages, indexed 0 and 1, while the first has the three
            // made by CreateTool.
            Assert.That(views[1].SelectNodes("Page/@Index").Cast<XmlNode>().Select(index => index.Value), Is.EqualTo(new[] { "0", "1" }));
            XmlNodeList pages = views[0].SelectNodes("Page");
            // Index and name are joined per page, so index 1 with name Page1 gives "1Page1".
            Assert.That(pages.Cast<XmlElement>().Select(page => page.GetAttribute("Index") + page.GetAttribute("Name")), Is.EqualTo(new[] { "0Home", "1Page1", "2Page2" }));
            Assert.That(((XmlElement)pages[1].SelectSingleNode("ToolLabel")).GetAttribute("Text"), Is.EqualTo("Pump speed"));
            // The location is written as "x,y", here 10,20.
            Assert.That(((XmlElement)pages[1].SelectSingleNode("ToolLabel")).GetAttribute("Location"), Is.EqualTo("10,20"));
            Assert.That(((XmlElement)pages[2].SelectSingleNode("ParameterGroup")).GetAttribute("Name"), Is.EqualTo("Settings"));
            Assert.That(((XmlElement)pages[0].SelectSingleNode("StaticImage")).GetAttribute("ImageName"), Is.EqualTo("Image1"));
            Assert.That(((XmlElement)pages[0]).GetAttribute("IsShared"), Is.EqualTo("true"));
            Assert.That(root.SelectNodes("SettingsView/Page").Count, Is.EqualTo(1));

            string sealedFile = Path.Combine(_directory, "Pump.wstool");
            // Save writes the sealed tool, and disposing closes the file before the generator
            // reads it.
            using (SealedToolDocument sealedTool = new SealedToolDocument(File.Create(sealedFile), tool))
            {
                sealedTool.Save();
            }
            generator = new ToolSpecificationGenerator(File.OpenRead(sealedFile), sealedFile);
            generator.Generate();
            // The sealed file yields the same pages: three in the first view plus two in the
            // second make five.
            Assert.That(generator.ToolSpecification.SelectNodes("ServiceTool/OnlineView/Page").Count, Is.EqualTo(5));
        }

        [Test]
        public void BindingCache_JoinsASessionToItsDesignedDevice_InTheViewItWasBoundIn()
        {
            ToolDocument tool = CreateTool();
            OnlineView view = tool.CurrentOnlineView;
            OnlineView otherView = tool.AddOnlineView();
            string bindingFile = Path.Combine(_directory, "Pump" + BindingCache.FileExtension);
            FakeSession session = new FakeSession(null, _sid, "node-7");
            // OnlineView is set before Add, so the binding is stored for that view.
            BindingCache cache = new BindingCache(bindingFile) { OnlineView = view };
            cache.Add(new DeviceBinding(session, view.DeviceApplications[0]));
            cache.Save();

            BindingCache reopened = new BindingCache(bindingFile) { OnlineView = view };
            DeviceBinding restored = null;
            // BindingCreated reports each binding restored, so the test can check which designed
            // device it joined.
            reopened.BindingCreated += binding => restored = binding;

            // A new cache on the same file and view finds the session again and joins it to that
            // view's first device application.
            Assert.That(reopened.RestoreBindings(new ISession[] { session }), Is.True);
            Assert.That(restored.DesignedDevice, Is.SameAs(view.DeviceApplications[0]));
            // In another view the stored binding does not apply: the session has no designed
            // device name there and nothing is restored.
            reopened.OnlineView = otherView;
            Assert.That(reopened.GetDesignedDeviceName(session), Is.Empty);
            Assert.That(reopened.RestoreBindings(new ISession[] { session }), Is.False);
        }
    }
}
