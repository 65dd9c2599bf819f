/*
 * Offers an object file or a device as the source of the parameters and stores the choice in the
 * application properties. The buttons are preset from the stored choice before the handlers are
 * attached, so restoring the choice neither rewrites the setting nor raises CheckChanged. Each
 * later switch stores the new choice first and then raises CheckChanged.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    /// <summary>
    /// Wizard page: where the application's parameters come from, an object file or a device.
    /// The choice last made is offered again.
    /// </summary>
    internal class SidSourceSelectionPanel : UserControl
    {
        private readonly RadioButton _objectFileRadioButton = new RadioButton();
        private readonly RadioButton _deviceRadioButton = new RadioButton();

        public event CheckChangedEventHandler CheckChanged;

        public SidSourceSelectionPanel()
        {
            _objectFileRadioButton.Text = "From an &object file (*.cof, *.out, *.abs)";
            _objectFileRadioButton.SetBounds(10, 10, 320, 22);
            _deviceRadioButton.Text = "From a &device";
            _deviceRadioButton.SetBounds(10, 36, 320, 22);
            Controls.AddRange(new Control[] { _objectFileRadioButton, _deviceRadioButton });
            ApplicationProperties.SidSourceOption last = ApplicationProperties.Singleton.LastUsedSidBuilderSource;
            _objectFileRadioButton.Checked = last == ApplicationProperties.SidSourceOption.ObjectFile;
            // A stored None leaves both buttons unchecked, and IsOptionChosen is then false.
            _deviceRadioButton.Checked = last == ApplicationProperties.SidSourceOption.Device;
            _objectFileRadioButton.CheckedChanged += OptionCheckedChanged;
            _deviceRadioButton.CheckedChanged += OptionCheckedChanged;
        }

        public bool IsOptionChosen
        {
            get { return OptionChosen != ApplicationProperties.SidSourceOption.None; }
        }

        public ApplicationProperties.SidSourceOption OptionChosen
        {
            get
            {
                if (_objectFileRadioButton.Checked)
                    return ApplicationProperties.SidSourceOption.ObjectFile;
                // With neither button checked this gives None.
                return _deviceRadioButton.Checked ? ApplicationProperties.SidSourceOption.Device : ApplicationProperties.SidSourceOption.None;
            }
        }

        private void OptionCheckedChanged(object sender, EventArgs e)
        {
            // Only the button turned on continues, so each switch is stored and reported once
            // rather than also for the button turned off.
            if (!((RadioButton)sender).Checked)
                return;
            // OptionChosen already reflects the new button here, because the sender is checked.
            ApplicationProperties.Singleton.LastUsedSidBuilderSource = OptionChosen;
            if (CheckChanged != null)
                CheckChanged();
        }
    }
}
