/*
 * Keeps an image and its bounds for a designer and stores them through serialization. It creates
 * StaticImage controls, and in design mode links each one to this descriptor through a
 * BindingCollection held in _bindings, keyed by the control. Each property setter raises
 * PropertyChanged and then NotifyChanged. A control's disposal removes its entry, and disposing
 * the descriptor detaches and clears them all. Specify hands the current values to a graph
 * renderer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Designer descriptor for a static image.
	/// </summary>
	[Serializable]
	internal class StaticImageDescriptor : Node, IControlDescriptor, INotifyPropertyChanged
	{
		#region Private Members
		/// <summary>
		/// Holds at most one BindingCollection per design-mode control. AddBindings adds an entry,
		/// and RemoveBindings drops it when the control is disposed or moved to a clone.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
		/// <summary>
		/// A new descriptor starts at the origin with a size of 100 by 50. The load constructor
		/// replaces this value.
		/// </summary>
		private Rectangle _bounds = new Rectangle(0, 0, 100, 50);
		private Image _image;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Constructors
		/// <summary>
		/// The copy refers to the same Image object; the image is not cloned.
		/// </summary>
		private StaticImageDescriptor(StaticImageDescriptor descriptor)
		{
			_bounds = descriptor._bounds;
			_image = descriptor._image;
		}

		public StaticImageDescriptor()
		{
		}

		//load constructor
		protected StaticImageDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one GetObjectData writes.
			_bounds = (Rectangle) info.GetValue("Bounds", typeof (Rectangle));
			// This goes through the Image setter, so PropertyChanged and NotifyChanged run during
			// loading.
			Image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Bounds", _bounds);
			ImageRepository.Singleton.SerializeImage(Image, "Image", info, context);
		}

		/// <summary>
		/// Handlers are detached before Clear, so a later control disposal cannot look up a removed
		/// key.
		/// </summary>
		public override void Dispose()
		{
			foreach (var pair in _bindings)
			{
				pair.Key.Disposed -= StaticImage_Disposed;
				pair.Value.Dispose();
			}
			_bindings.Clear();
            
			base.Dispose();
		}
		#endregion

		#region Public Properties
		public Image Image
		{
			get { return _image; }
			set
			{
				_image = value;
				SignalPropertyChanged("Image");
			}
		}

		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// Rectangle is a struct held in a field, so only the stored location changes and
				// the size stays as it was.
				_bounds.Location = value;
				SignalPropertyChanged("Location");
			}
		}

		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				_bounds.Size = value;
				SignalPropertyChanged("Size");
			}
		}
		#endregion

		#region Private Methods
		private void SignalPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			// NotifyChanged runs even when no handler is attached to PropertyChanged.
			NotifyChanged();
		}
		#endregion

		#region Interface IControlDescriptor
		public IControlDescriptor DeepCopy()
		{
			return new StaticImageDescriptor(this);
		}
		
		/// <summary>
		/// Moves this control's bindings to the clone, so later edits to the clone reach the
		/// control.
		/// </summary>
		public IControlDescriptor DeepCopy(Control control)
		{
			var clone = new StaticImageDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				// The control's Disposed handler moves with its bindings, so a later disposal
				// clears the clone's dictionary instead of this one.
				RemoveBindings(control as StaticImage);
				clone.AddBindings(control as StaticImage);
			}
			return clone;
		}

		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider)
		{
			var staticImage = new StaticImage
			{
				Tag = this,
				Image = _image,
				Bounds = _bounds
			};

			// Only design-mode images are bound. A run-time image keeps the values it was created
			// with.
			if(isInDesignMode)
			{
				AddBindings(staticImage);
			}

			return staticImage;
		}

		private void AddBindings(StaticImage staticImage)
		{
			staticImage.Disposed += StaticImage_Disposed;
			// These names are the properties kept in step between descriptor and control, and any
			// new bound property must be listed here.
			_bindings.Add(staticImage, new BindingCollection(this, staticImage, new[] { "Image", "Location", "Size" }));
		}

		private void RemoveBindings(StaticImage staticImage)
		{
			staticImage.Disposed -= StaticImage_Disposed;
			_bindings[staticImage].Dispose();
			_bindings.Remove(staticImage);
		}

		private void StaticImage_Disposed(object sender, EventArgs e)
		{
			// RemoveBindings also detaches this handler, so each control is removed only once.
			RemoveBindings(sender as StaticImage);
		}
		#endregion

		#region Specify
        public override void Specify(IGraphRenderer formatter)
        {
        	// The descriptor's own values are sent, not those of any created control.
        	formatter.RenderStaticImage(Image, Location, Size, IsShared);
        }
        #endregion
	}
}
