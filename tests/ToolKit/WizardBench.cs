// Helpers of the settings and wizard tests (a window to pump, SID files served from the test data,
// the services the program registers): not product code.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;

namespace Obtanix.Tests.ToolKit
{
    internal static class Ui
    {
        /// <summary>
        /// Runs the window messages (and the calls marshalled to them) until done holds.
        /// </summary>
        public static void WaitFor(Func<bool> done, string what, int seconds = 10, Func<string> state = null)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    Assert.Fail("Timed out waiting for " + what + (state == null ? string.Empty : " " + state()));
                }
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs a wizard to its "Finished" page and gives that page's message: each page that
        /// needs an answer (a file, a password, a SID, ...) is given to act once, the others are
        /// passed with Next; a dialog it opens goes to answerDialog, and fails the test if that
        /// does not answer it.
        /// </summary>
        public static string Finish(Obtanix.ToolKit.Wizard.WizardUI wizard, Action<Control> act, Func<Form, bool> answerDialog = null, int seconds = 20)
        {
            var answered = new HashSet<string>();
            string message = null;
            var dialogs = new List<string>();
            EventHandler closeDialogs = (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != wizard).ToList())
                {
                    if (answerDialog != null && answerDialog(dialog))
                    {
                        continue;
                    }
                    dialogs.Add(dialog.Text + ": " + string.Join(" ", FindAll<Control>(dialog).Select(c => c.Text)));
                    dialog.Close();
                }
            };
            Application.Idle += closeDialogs;
            try
            {
            WaitFor(() =>
            {
                Control panel = wizard.CurrentPanel;
                string title = Find<Label>(wizard, "_titleLabel").Text;
                if (title == "Finished")
                {
                    message = ((Obtanix.ToolKit.Wizard.MessagePanel)panel).Message;
                    return true;
                }
                if (panel != null && NeedsAnswer(panel) && answered.Add(panel.GetHashCode() + title))
                {
                    act(panel);
                }
                else if (Find<Button>(wizard, "_nextButton").Enabled)
                {
                    wizard.NextButtonPerformClick();
                }
                return false;
            }, "the wizard to finish", seconds, () => "on " + Find<Label>(wizard, "_titleLabel").Text + " (" + wizard.CurrentPanel + ")");
            }
            finally
            {
                Application.Idle -= closeDialogs;
            }
            Assert.IsEmpty(dialogs, "dialogs shown by the wizard");
            return message;
        }

        private static bool NeedsAnswer(Control panel) =>
            panel is Obtanix.ToolKit.Wizard.FileSelectionPanel || panel is Obtanix.ToolKit.Security.SecurityLoginPanel
            || panel is Obtanix.ToolKit.Security.SeedKeySecurityLoginPanel || panel is Obtanix.ToolKit.SidSelection.SidSpecSelectorPanel
            || panel is Obtanix.ToolKit.Wizard.PreserveSettingsPanel;

        /// <summary>
        /// Acts once on the first form of the type that opens (a modal dialog, while the code
        /// that showed it waits).
        /// </summary>
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    Application.Idle -= idle;
                    act(form);
                }
            };
            Application.Idle += idle;
        }

        /// <summary>
        /// The controls of the type under the control, depth first.
        /// </summary>
        public static IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (T found in FindAll<T>(child))
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// The first control of the type under the control, depth first.
        /// </summary>
        public static T Find<T>(Control parent, string name = null) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T && (name == null || child.Name == name))
                {
                    return (T)child;
                }
                T found = Find<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The SID files of a folder, found by their identifier.
    /// </summary>
    internal class SidFolder : ISidDocumentProvider
    {
        private readonly string[] _files;

        public SidFolder(params string[] files)
        {
            _files = files;
        }

        public bool IsOneAndOnlySidProvider => false;

        public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier)
        {
            string file = _files.FirstOrDefault(f => new SidDocument(f).Identifier.Equals(sidIdentifier));
            return file == null ? null : new SidDocument(file);
        }

        public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications) =>
            _files.Select(f => (ISidDocument)new SidDocument(f)).Where(s => specifications.Contains(s.Specification)).ToList();

        public ISidDocument OpenSidDocument(string sidFilePath) => new SidDocument(sidFilePath);

        public SidFileProperties[] GetSidFileProperties() => _files.Select(f =>
        {
            var sid = new SidDocument(f);
            return new SidFileProperties { Identifier = sid.Identifier, Specification = sid.Specification, Description = sid.ApplicationDescription, FileName = f, Location = Path.GetDirectoryName(f) };
        }).ToArray();
    }

    /// <summary>
    /// Keeps what the program tells the user.
    /// </summary>
    internal class UserMessages : IUserInteraction
    {
        public readonly List<string> Messages = new List<string>();

        public void Wait() { }

        public void StopWaiting() { }

        public void InformUser(string title, string message) => Messages.Add(message);

        public void DisplayError(string title, string message) => Messages.Add(message);
    }

    /// <summary>
    /// The services the program adds to its container that the settings editor and the wizards
    /// ask for, in the program's own container.
    /// </summary>
    internal static class Services
    {
        public static IServiceContainer Register(params string[] sidFiles)
        {
            var container = ToolKitApplication.Singleton;
            Replace(container, typeof(ISidDocumentProvider), new SidFolder(sidFiles));
            Replace(container, typeof(WindowsManagerService), new WindowsManagerService(null));
            return container;
        }

        /// <summary>
        /// The settings service as the program registers it (no tool open, so no designed
        /// editors), telling the user through the messages given.
        /// </summary>
        public static Obtanix.ToolKit.Settings.SettingsManagerService Settings(UserMessages messages, params string[] sidFiles)
        {
            var container = Register(sidFiles);
            var service = new Obtanix.ToolKit.Settings.SettingsManagerService(null, messages, container);
            Replace(container, typeof(Obtanix.ToolKit.Settings.SettingsManagerService), service);
            return service;
        }

        public static string Data(string name) => Path.Combine(TestContext.CurrentContext.TestDirectory, "ToolKit", "Data", name);

        public static void Replace(IServiceContainer container, Type type, object service)
        {
            container.RemoveService(type);
            container.AddService(type, service);
        }
    }
}
