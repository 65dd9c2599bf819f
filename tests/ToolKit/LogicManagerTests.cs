/*
 * Binds a logic manager control for Pump.Interlock to a settings file and checks the setting shown
 * in its panel. The test then opens the edit dialog and drives it from a timer, because the edit
 * button's click returns only after the dialog closes. It checks that an out-of-range delay
 * disables OK, that a valid edit reaches the file in hundredths with untouched fields kept, and
 * that the control shows the new value.
 */
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests.Sid;
using Obtanix.ToolKit.Tool.LogicManager;
using static Obtanix.Tests.ToolKit.RunMode;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// A logic manager shown from a settings file's logic manager setting, edited in the logic
    /// manager dialog.
    /// </summary>
    public class LogicManagerTests
    {
        [Test]
        public void TheLogicManagerDialogEditsALogicManagerSetting()
        {
            using (SidDocument sid = SidDocumentTests.Open())
            using (var window = new Form())
            {
                var file = new SettingsFile(sid);
                // The application name is null because the values come from a settings file, not
                // from a connected device.
                var name = new ToolParameterName(null, new ParameterName("Pump.Interlock"));
                var descriptor = new LogicManagerControlDescriptor(name, (LogicManagerDescriptor)sid.LogicManagerDescriptors[name.ParameterName]);
                var control = (LogicManager)descriptor.CreateControl(false, null);
                window.Controls.Add(control);
                window.Show();
                var registry = new ParameterDocumentUserRegistry();
                // The null polling group means nothing is polled, so every value shown comes from
                // the file handed over on the next line.
                control.Register(registry, () => NullParameterPollingGroup.Singleton);
                // Handing the file to the registry fills the registered control's panel with the
                // setting's values, which the assertions below read.
                registry.ParametersAvailable(file);

                LogicManagerConfigPanel shown = Field<LogicManagerConfigPanel>(control, "_configPanel");
                Assert.AreEqual("Or", ((ComboBox)shown.Controls["_binaryOperator2"]).Text, "the setting's value is shown");
                Assert.AreEqual("1.5", ((TextBox)shown.Controls["_delayOnTextBox"]).Text);
                Button edit = Field<Button>(control, "_editButton");
                Assert.IsTrue(edit.Enabled);

                bool? okWithInvalidDelay = null;
                bool? okWithValidDelay = null;
                // A Windows Forms timer ticks on the UI thread's message loop, and that loop keeps
                // running while the dialog is open, so the tick can reach the dialog.
                using (var timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        var form = Application.OpenForms["LogicManagerForm"];
                        // Ticks that come before the dialog has opened return and try again 50 ms
                        // later.
                        if (form == null)
                        {
                            return;
                        }
                        // The timer is stopped first so that no later tick acts on the dialog
                        // again while it closes.
                        timer.Stop();
                        LogicManagerConfigPanel panel = Field<LogicManagerConfigPanel>(form, "_logicManagerConfigPanel");
                        Button ok = Field<Button>(form, "_okButton");
                        ((ComboBox)panel.Controls["_binaryOperator1"]).SelectedItem = LogicManagerValue.BinaryOperator.Or;
                        ((TextBox)panel.Controls["_delayOnTextBox"]).Text = "1000";
                        // In hundredths, 1000 would be 100000, above the 65535 that 655.35 gives,
                        // so OK is expected to be disabled.
                        okWithInvalidDelay = ok.Enabled;
                        ((TextBox)panel.Controls["_delayOnTextBox"]).Text = "2.25";
                        okWithValidDelay = ok.Enabled;
                        // OK is clicked only when it is enabled, which commits the edit. Otherwise
                        // the form is closed, so the edit click returns and the assertions report
                        // the failure.
                        if (ok.Enabled)
                            ok.PerformClick();
                        else
                            form.Close();
                    };
                    timer.Start();
                    edit.PerformClick();
                }

                Assert.IsFalse(okWithInvalidDelay, "a delay over 655.35 is refused");
                Assert.IsTrue(okWithValidDelay, "a valid change");
                var value = (LogicManagerValue)file.GetLogicManagerParameter(name.ParameterName).Value;
                Assert.AreEqual(LogicManagerValue.BinaryOperator.Or, value.BinaryOperator1);
                // 2.25 is stored as 225 hundredths.
                Assert.AreEqual(225u, value.DelayOn, "hundredths");
                Assert.AreEqual(LogicManagerValue.UnaryOperator.Not, value.UnaryOperator2, "the rest as it was");
                Assert.AreEqual("2.25", ((TextBox)shown.Controls["_delayOnTextBox"]).Text, "the new value is shown");
                // Unregistering detaches the control from the registry before the window and the
                // SID are disposed.
                control.Unregister(registry);
            }
        }
    }
}
