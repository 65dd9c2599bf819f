/*
 * Shows one device parameter as a picture by choosing an image from the text of the parameter's
 * value. ParametersAvailable looks the parameter up and subscribes to its ValueUpdated, then
 * SecurityLevelChanged either polls it or asks for one read. Each update then picks the image.
 * ParametersAvailable, SecurityLevelChanged and ParametersUnavailable share _parameter and
 * _pollingGroup, and SecurityLevelChanged does nothing until ParametersAvailable has found a
 * parameter. Missing, hidden, unvalued and read-restricted parameters get a fixed image and
 * tooltip instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows the image paired with the parameter's current value (its text, e.g. an enumeration's
    /// element name), or the else image when no pairing matches; the error image while the
    /// parameter is missing or its value unavailable, the lock while it may not be read.
    /// </summary>
    public class ToolKitImagePanel : PictureBox, IParameterDocumentUser, IDeviceAssociate
    {
        private readonly ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private readonly ToolTip _toolTip = new ToolTip();
        private List<ValueImagePairing> _images = new List<ValueImagePairing>();
        private Image _elseImage;
        private IBasicParameter _parameter;
        private IParameterPollingGroup _pollingGroup;

        public ToolKitImagePanel()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
            Size = new Size(64, 64);
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; }
        }

        public bool UpdateContinuously { get; set; }

        public List<ValueImagePairing> Images
        {
            get { return _images; }
            // Null becomes an empty list, so the Find in ValueUpdated needs no null check. A list
            // that is given is stored itself, not copied.
            set { _images = value ?? new List<ValueImagePairing>(); }
        }

        public Image ElseImage
        {
            get { return _elseImage; }
            set { _elseImage = value; }
        }

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(ParameterName);
            // A missing or hidden parameter shows the error image and leaves the control
            // unsubscribed, with no polling group stored.
            if (_parameter == null || _parameter.IsHidden)
            {
                _parameter = null;
                ShowState(Resources.Error, "The parameter is not available from the device's application program.");
                return;
            }
            _pollingGroup = pollingGroup;
            // Subscribing before SecurityLevelChanged starts polling or a read means the value it
            // delivers reaches ValueUpdated.
            _parameter.ValueUpdated += ValueUpdated;
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                // Removal goes to the group stored when the parameter became available, and falls
                // back to the one passed in.
                _parameter.RemoveFromPollingGroup(_pollingGroup ?? pollingGroup, this);
                _parameter = null;
            }
            ShowState(null, string.Empty);
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }
            if (_parameter.IsReadRestricted)
            {
                // A restricted parameter is taken out of polling. ValueUpdated also ignores it, so
                // a late update cannot replace the lock image.
                _parameter.RemoveFromPollingGroup(_pollingGroup, this);
                ShowState(Resources.Lock, "Not Authorized");
            }
            else if (UpdateContinuously)
            {
                // Removing and then adding re-enrols the control from whatever state an earlier
                // call left, for example after the lock.
                _parameter.RemoveFromPollingGroup(_pollingGroup, this);
                _parameter.AddToPollingGroup(_pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null || _parameter.IsReadRestricted || IsDisposed)
            {
                return;
            }
            if (!_parameter.IsValued)
            {
                ShowState(Resources.Error, "Value Unavailable");
                return;
            }
            // The invariant culture keeps the text independent of the user's culture, such as the
            // decimal separator of a number, so it can match the stored pairing values.
            string value = _parameter.ValueAsString(null, CultureInfo.InvariantCulture);
            // The first pairing with exactly equal, case-sensitive text wins. With no match the
            // else image is used, which may be null and leave the box empty. The tooltip shows the
            // value in every case.
            ValueImagePairing pairing = _images.Find(pair => pair.Value == value);
            ShowState(pairing != null ? pairing.Image : _elseImage, value);
        }

        private void ShowState(Image image, string toolTip)
        {
            Image = image;
            _toolTip.SetToolTip(this, toolTip);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the parameter so that updates stop reaching the control.
                // ValueUpdated's IsDisposed check covers any update that still arrives.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
