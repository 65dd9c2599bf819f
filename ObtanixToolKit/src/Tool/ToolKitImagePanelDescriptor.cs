/*
 * Keeps the settings of one image panel as a graph node and makes live ToolKitImagePanel controls
 * from them. It also copies itself and writes itself out, both for serialization and for a graph
 * renderer. Every property setter goes through SignalPropertyChanged, so each change triggers both
 * the node's NotifyChanged and PropertyChanged. In serialization, the value images are stored as
 * an array of values plus one image entry per index. GetObjectData and the serialization
 * constructor must therefore use the same keys and the same index order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The saved model of an image panel: its parameter, the image for each value (and for any
    /// other value), whether the value is polled, and its bounds. Images are kept in the tool's
    /// image repository.
    /// </summary>
    [Serializable]
    internal class ToolKitImagePanelDescriptor : Node, IControlDescriptor, INotifyPropertyChanged, IParameterAssociate
    {
        private ToolParameterName _toolParameterName;
        private List<ValueImagePairing> _images = new List<ValueImagePairing>();
        private Image _elseImage;
        /// <summary>
        /// New descriptors poll by default, and the bounds below match the default size a new panel
        /// gives itself.
        /// </summary>
        private bool _updateContinuously = true;
        private Rectangle _bounds = new Rectangle(0, 0, 64, 64);

        public event PropertyChangedEventHandler PropertyChanged;

        public ToolKitImagePanelDescriptor(ToolParameterName toolParameterName)
        {
            _toolParameterName = toolParameterName;
        }

        private ToolKitImagePanelDescriptor(ToolKitImagePanelDescriptor other)
        {
            // The parameter name and the pairings are new objects, but the Image instances and the
            // else image are shared with the original.
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _images = other._images.Select(pair => new ValueImagePairing(pair.Value, pair.Image)).ToList();
            _elseImage = other._elseImage;
            _updateContinuously = other._updateContinuously;
            _bounds = other._bounds;
        }

        protected ToolKitImagePanelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = (ToolParameterName)info.GetValue("_parameterName", typeof(ToolParameterName));
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = (Rectangle)info.GetValue("Bounds", typeof(Rectangle));
            // Values[i] pairs with the image stored under "Image" + i, in the order GetObjectData
            // writes them.
            string[] values = (string[])info.GetValue("Values", typeof(string[]));
            for (int i = 0; i < values.Length; i++)
            {
                _images.Add(new ValueImagePairing(values[i], ImageRepository.Singleton.DeserializeImage("Image" + i, info, context)));
            }
            _elseImage = ImageRepository.Singleton.DeserializeImage("ElseImage", info, context);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            // For example, pairings ("On", a) and ("Off", b) are written as Values ["On", "Off"],
            // with a under "Image0" and b under "Image1".
            info.AddValue("Values", _images.Select(pair => pair.Value).ToArray());
            for (int i = 0; i < _images.Count; i++)
            {
                ImageRepository.Singleton.SerializeImage(_images[i].Image, "Image" + i, info, context);
            }
            ImageRepository.Singleton.SerializeImage(_elseImage, "ElseImage", info, context);
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; SignalPropertyChanged("ParameterName"); }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; SignalPropertyChanged("DeviceName"); }
        }

        /// <summary>
        /// The image for each value; changes to the list are taken by assigning it again.
        /// </summary>
        public List<ValueImagePairing> Images
        {
            get { return _images; }
            set { _images = value ?? new List<ValueImagePairing>(); SignalPropertyChanged("Images"); }
        }

        public Image ElseImage
        {
            get { return _elseImage; }
            set { _elseImage = value; SignalPropertyChanged("ElseImage"); }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { _updateContinuously = value; SignalPropertyChanged("UpdateContinuously"); }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            // Rectangle is a struct held in a field, so setting its Location changes _bounds in
            // place.
            set { _bounds.Location = value; SignalPropertyChanged("Location"); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; SignalPropertyChanged("Size"); }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            NotifyChanged();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The panel takes the descriptor's settings once; the design surface edits the
        /// descriptor (its property grid) and shows the panel anew.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
        {
            // Tag links the control back to this descriptor until DeepCopy(Control) points it at a
            // copy. Images hands over the descriptor's own list, so the panel and the descriptor
            // hold the same list object.
            return new ToolKitImagePanel
            {
                Tag = this,
                Bounds = _bounds,
                ParameterName = _toolParameterName.ParameterName,
                DeviceName = _toolParameterName.DeviceName,
                UpdateContinuously = _updateContinuously,
                Images = _images,
                ElseImage = _elseImage
            };
        }

        public IControlDescriptor DeepCopy()
        {
            return new ToolKitImagePanelDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            ToolKitImagePanelDescriptor copy = new ToolKitImagePanelDescriptor(this);
            // After this the control refers to the copy, and the original descriptor is no longer
            // its Tag.
            control.Tag = copy;
            return copy;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // ToDictionary needs distinct value texts, so two pairings with the same value make it
            // throw ArgumentException.
            formatter.RenderToolKitImagePanel(_toolParameterName, _images.ToDictionary(pair => pair.Value, pair => pair.Image), _elseImage,
                _updateContinuously, Location, Size, IsShared);
        }
    }
}
