using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Stubs;
using Obtanix.Tcp;
using Obtanix.Tests.Servlink;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Wizard;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The settings wizards against the Servlink device stand-in over TCP: settings saved from the
    /// device to a file and loaded from a file into it, and a file moved to another application.
    /// </summary>
    public class SettingsWizardTests
    {
        private string _directory;
        private ServlinkDevice _device;
        private ServlinkTcpServer _server;
        private WizardUI _wizard;
        private TcpNetwork _network;

        [SetUp]
        public void SetUp()
        {
            _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_directory);
            Services.Settings(new UserMessages(), Services.Data("Pump.sid"), Services.Data("Pump2.sid"));
            _device = Pump.Device();
            _server = new ServlinkTcpServer(_device);
            _server.Start(0);
            _wizard = new WizardUI("Test", null);
            _wizard.Show();
            _network = DeviceWizardTests.Network(_wizard, _server.Port);
        }

        [TearDown]
        public void TearDown()
        {
            _network.Dispose();
            _wizard.Dispose();
            _server.Stop();
            Directory.Delete(_directory, true);
        }

        private static SettingsFile Read(string path)
        {
            var file = new SettingsFile(path);
            file.Read();
            return file;
        }

        /// <summary>
        /// Gives the file pages the files in turn. The panel tells of a file set from code before
        /// it shows it, so each is set twice, as a file chosen again.
        /// </summary>
        private static Action<Control> Choose(params string[] files)
        {
            int next = 0;
            return panel =>
            {
                ((FileSelectionPanel)panel).FileNameSelected = files[next];
                ((FileSelectionPanel)panel).FileNameSelected = files[next++];
            };
        }

        [Test]
        public void TheSaveWizardSavesTheDeviceSettingsToAFile()
        {
            Pump.SetNumber(_device, 0x100, 1800);
            string path = SettingsEditorTests.NewFile(_directory, "saved.wset");
            using (new Obtanix.ToolKit.Wizard.SettingsSaver(_wizard, _network, ToolKitApplication.Singleton, _wizard))
            {
                StringAssert.Contains("successfully", Ui.Finish(_wizard, Choose(path)));
            }
            SettingsFile saved = Read(path);
            Assert.AreEqual("PUMP-1.0", saved.SidIdentifier.ToString());
            Assert.AreEqual("1800", SettingsEditorTests.Value(saved, "Pump.Speed"));
        }

        [Test]
        public void TheLoadWizardLoadsAFileIntoTheDevice()
        {
            string path = SettingsEditorTests.NewFile(_directory, "load.wset", speed: "2100");
            using (new SettingsLoader(_wizard, _network, ToolKitApplication.Singleton, _wizard))
            {
                StringAssert.Contains("successfully", Ui.Finish(_wizard, Choose(path)));
            }
            Assert.AreEqual(2100, Pump.Number(_device, 0x100));
        }

        [Test]
        public void TheReassociateWizardMovesAFileToAnotherApplication()
        {
            string original = SettingsEditorTests.NewFile(_directory, "original.wset", speed: "900");
            string target = Path.Combine(_directory, "target.wset");
            File.WriteAllBytes(target, new byte[0]);
            Action<Control> files = Choose(original, target);
            using (new ReassociateSettings(_wizard, ToolKitApplication.Singleton, null))
            {
                string message = Ui.Finish(_wizard, panel =>
                {
                    var sids = panel as SidSpecSelectorPanel;
                    if (sids != null)
                    {
                        ListView list = Ui.Find<ListView>(sids);
                        list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "Pump Test-2").Selected = true;
                        return;
                    }
                    files(panel);
                }, dialog =>
                {
                    // The new application's settings that the file lacks keep their defaults.
                    Ui.Find<Button>(dialog, "_okButton").PerformClick();
                    return dialog is Obtanix.ToolKit.Settings.SettingsResolutionForm;
                });
                StringAssert.Contains("successfully", message);
            }
            SettingsFile moved = Read(target);
            Assert.AreEqual("PUMP-2.0", moved.SidIdentifier.ToString());
            Assert.AreEqual("900", SettingsEditorTests.Value(moved, "Pump.Speed"));
            Assert.AreEqual("5", SettingsEditorTests.Value(moved, "Pump.Ramp"), "a setting the original lacks gets the new application's default");
        }
    
        [Test]
        public void AFileOfAnotherApplicationLoadsAfterItsDifferencesAreShownAndIsRefusedWhereTheSidIsStrict()
        {
            string other = SettingsEditorTests.NewFile(_directory, "other.wset", "Pump2.sid", "2200");
            string refusal;
            using (new SettingsLoader(_wizard, _network, ToolKitApplication.Singleton, _wizard))
            {
                StringAssert.Contains("successfully", Ui.Finish(_wizard, Choose(other)));
            }
            Assert.AreEqual(2200, Pump.Number(_device, 0x100), "the settings both applications have are loaded");

            Services.Settings(new UserMessages(), Services.Data("PumpStrict.sid"), Services.Data("Pump2.sid"));
            Pump.SetNumber(_device, 0x100, 1500);
            using (var wizard = new WizardUI("Test", null))
            using (TcpNetwork network = DeviceWizardTests.Network(wizard, _server.Port))
            {
                wizard.Show();
                using (new SettingsLoader(wizard, network, ToolKitApplication.Singleton, wizard))
                {
                    refusal = Ui.Finish(wizard, Choose(other));
                }
            }
            StringAssert.Contains("No settings conversion library converts the file", refusal);
            Assert.AreEqual(1500, Pump.Number(_device, 0x100));
        }
    
        [Test]
        public void TheFirmwareWizardLoadsAnApplicationAndPutsTheDeviceSettingsBackConverted()
        {
            _device.ProgrammingPassword = "flash";
            Pump.SetNumber(_device, 0x100, 1700);
            ApplicationProperties.Singleton.PreserveDeviceSettings = ApplicationProperties.SettingsPreservationOption.Preserve;
            ApplicationProperties.Singleton.LastUsedAppFile = string.Empty;
            using (new FirmwareUpdater(_wizard, _network, _wizard, ToolKitApplication.Singleton))
            {
                string message = Ui.Finish(_wizard, panel =>
                {
                    if (panel is FileSelectionPanel)
                    {
                        Choose(Pump.Data("Pump.scp"))(panel);
                    }
                    else if (panel is Obtanix.ToolKit.Security.SeedKeySecurityLoginPanel)
                    {
                        Ui.Find<TextBox>(panel, "_codeTextBox").Text = "flash";
                    }
                }, null, 40);
                StringAssert.Contains("success", message);
            }
            Assert.AreEqual("PUMP-2.0", _device.Identifier);
            Assert.AreEqual(1700, Pump.Number(_device, 0x100), "the setting kept across the load");
        }
    }
}
