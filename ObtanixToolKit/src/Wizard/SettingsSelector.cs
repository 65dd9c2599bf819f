/*
 * Runs the optional group-selection step of a wizard for a parameter document. If the document's
 * SID document supports groups, SelectGroups shows the selection panel and wires the Next and
 * Cancel buttons; otherwise it calls the finished delegate at once. The panel's selection events
 * keep Next enabled only while the selection is valid. Next detaches the button handlers before
 * calling finished, after which SelectedGroups gives the chosen groups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Wizard
{
    public class SettingsSelector : IDisposable
    {
        #region Delegates

        public delegate void SettingsSelectionFinishedDelegate();

        #endregion

        #region Private Fields

        private IWizardUI _wizardForm;
        private readonly IParameterDocument _paramDocument;

        /// <summary>
        /// Created together with the selector, even when groups are not supported and the panel is
        /// never shown.
        /// </summary>
        private SettingsSelectionPanel _settingsSelectionPanel = new SettingsSelectionPanel();

        private readonly SettingsSelectionFinishedDelegate _finished;

        #endregion

        #region Constructor

        public SettingsSelector(IWizardUI wizardForm, IParameterDocument paramDocument, SettingsSelectionFinishedDelegate finished)
        {
            _wizardForm = wizardForm;
            _paramDocument = paramDocument;
            _finished = finished;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Detaches only the panel's selection event and disposes the panel; the Next and Cancel
        /// handlers remove the wizard button handlers.
        /// </summary>
        public void Dispose()
        {

            if (_settingsSelectionPanel != null)
            {
                _settingsSelectionPanel.SelectionChanged -=
                    _settingsSelectionPanel_SettingsSelectionChanged;

                _settingsSelectionPanel.Dispose();
                _settingsSelectionPanel = null;
            }
        }

        public ICollection<GroupDescriptor> SelectedGroups
        {
            get
            {
                // Without group support the result is an empty array rather than the panel's
                // selection, so callers can read it either way. With group support it must be read
                // before Dispose, which sets the panel to null.
                if (_paramDocument.SidDocument.SupportsGroups == false)
                {
                    return new GroupDescriptor[0];
                }

                return _settingsSelectionPanel.SelectedGroups;
            }
        }

        public void SelectGroups()
        {
            if (_paramDocument.SidDocument.SupportsGroups)
            {
                _settingsSelectionPanel.InitializeGroups(_paramDocument.SidDocument);
                _wizardForm.NextButtonEnabled = true;
                _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
                _wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;

                _settingsSelectionPanel.SelectionChanged += _settingsSelectionPanel_SettingsSelectionChanged;
                _wizardForm.SwitchPanel(
                    _settingsSelectionPanel, "Group Selection", "Select the settings to be saved");
            }
            else
            {
                _finished();
            }   
        }

        #endregion

        private void _settingsSelectionPanel_SettingsSelectionChanged(bool validSelection)
        {
            _wizardForm.NextButtonEnabled = validSelection;
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            RemoveWizardListeners();
            _finished();
        }

        /// <summary>
        /// Cancel only detaches the button handlers; the finished delegate is not called.
        /// </summary>
        private void _wizardForm_CancelButtonClicked(object sender, EventArgs e)
        {
            RemoveWizardListeners();
        }

        private void RemoveWizardListeners()
        {
            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
        }
    }
}
