using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections;
using System.Runtime.InteropServices;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Design-time designer. It replaces the window target of each descendant control so that
	/// WM_GETOBJECT client requests are answered with that control's own AccessibilityObject. All
	/// other messages go to the previous target.
	/// </summary>
	internal class AccessibleControlDesigner : ControlDesigner
	{
		// Windows message constants
		private const int WM_GETOBJECT	= 0x003D;
		// AccessibleObjects message constants
		private const int OBJID_CLIENT	= -4;

		// Window target for the entire form
		private WindowTarget _mWndTarget = new WindowTarget();

		// Forward declarations for interop calls
		[DllImport("oleacc.dll", EntryPoint = "LresultFromObject",
			ExactSpelling=true, CharSet=CharSet.Auto)]
		private static extern IntPtr LresultFromObject(
			ref Guid	refiid,
			IntPtr	wParam,
			IntPtr	pAcc);

		// Constructor for the designer class
		public AccessibleControlDesigner()
		{
		}

		// Table to hold all our WindowTargets
		private Hashtable _mControlTargets = new Hashtable();

		#region IWindowTarget implementation
		// WindowTarget is an internal class which is responsible for directing messages
		// intended for Form and its subcontrols to our class.
		private class WindowTarget : IWindowTarget
		{
			// The control to which this windowTarget attaches
			private Control _ctl;
			// The original window target, which receives the messages we don't handle
			private IWindowTarget _oldTarget;

            public void OnHandleChange(IntPtr handle) { }

			// Implementation of IWindowTarget interface
			// WindowMessages are forwarded to this function.
			public void OnMessage(ref Message m)
			{
				// When form is loaded, it will give us our object from AccessibleObject.
				// We then convert that object (which is in IAccessible* format) to an
				// LRESULT for the message.
				if (m.Msg == WM_GETOBJECT)
				{	
					// If the request is object request, send it along.
					if (OBJID_CLIENT == unchecked((int) (long) m.LParam))
					{
						// Make the right GUID
						// {618736E0-3C3D-11CF-810C-00AA00389B71} = IID_IAccessible
						Guid guidIaccessible = new Guid(0x618736E0, 0x3C3D, 0x11CF, 0x81, 0x0C, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);

						// We create an LRESULT from our call
						try
						{
							// Get our AccessibleObject
							Accessibility.IAccessible iAccessible = _ctl.AccessibilityObject;
							// A zero result means no accessible object is supplied.
							if (iAccessible == null)
								m.Result = IntPtr.Zero;
							else
							{
								// Create a COM wrapper to pass to LresultFromObject
								IntPtr iUnknown = Marshal.GetIUnknownForObject(iAccessible);
								// GetIUnknownForObject adds a reference. It is released here
								// whether or not LresultFromObject throws; LresultFromObject keeps
								// its own reference for the caller.
								try
								{
									m.Result = LresultFromObject(ref guidIaccessible, m.WParam, iUnknown);
								}
								finally
								{
									Marshal.Release(iUnknown);
								}
							}
						}
						catch (Exception e)
						{
							// If we run into any error, make sure someone hears it, hopefully
							// an user actually cares.
							Debug.Assert(false, e.ToString());
							throw e;
						}
					}
				}
				// This is not really necessary, though it's possible that some messages are intercepted
				// by us and some other authority cares about them.
				else
					_oldTarget.OnMessage(ref m);
			}

			// Control property to hold current control (set by AccessibleControlDesigner above)
			public Control ThisControl
			{
				get { return _ctl; }
				set { _ctl = value; }
			}

			// OldTarget property, which is used to pass message if we don't hear them.
			public IWindowTarget OldTarget
			{
				get { return _oldTarget; }
				set { _oldTarget = value; }
			} 
		}
		#endregion

		/// <summary>
		/// Each read installs targets on any descendants not yet hooked. The designed control
		/// itself is never hooked, only its children and their descendants.
		/// </summary>
		public override AccessibleObject AccessibilityObject
		{
			get
			{
				// Now we are talking, this should be safe
				AttachWindowTargets();
				return base.AccessibilityObject;
			}
		}

        /// <summary>
        /// Original targets are restored while dragging. They are installed again on the next
        /// AccessibilityObject read.
        /// </summary>
        protected override void OnMouseDragBegin(int x, int y)
        {
            DetachWindowTargets();
            base.OnMouseDragBegin(x, y);
        }

        private readonly Design.KeptDesignerProperties _keptProperties = new Design.KeptDesignerProperties();

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            _keptProperties.Keep(properties);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            _keptProperties.Restore(properties);
            base.PostFilterProperties(properties);
        }

        protected override void Dispose(bool disposing)
        {
            // Restores the original targets so controls stop routing messages to this designer
            // once it is gone.
            if(disposing)
                DetachWindowTargets();
            base.Dispose(disposing);
        }

        // Attach a windows target to each of the controls contained in Form
        private void AttachWindowTargets()
        {
            if (Control != null)
                RecursivelyAddWindowTargets(Control);
        }

        // Detach window targets from each control
        private void DetachWindowTargets()
        {
            // Restores each previous target. The table is cleared so a later attach hooks the
            // controls afresh.
            foreach (WindowTarget wt in _mControlTargets.Values)
                wt.ThisControl.WindowTarget = wt.OldTarget;

            _mControlTargets.Clear();
        }

		// Control enumeration routine
		private void RecursivelyAddWindowTargets(Control parent)
		{
			if (parent == null)
				return;

			// Scan through the child controls
			foreach (Control ctl in parent.Controls)
			{
				// Only Handle non-client Windows
				// Also add message handlers once and only once
				if (!_mControlTargets.Contains(ctl) && ctl.AccessibilityObject.Role != AccessibleRole.Client)
				{
					// Create the window target
					WindowTarget wt = new WindowTarget();
					// Remember the control
					wt.ThisControl = ctl;
					// Remember the target
					wt.OldTarget = ctl.WindowTarget;
					// Install our target
					ctl.WindowTarget = wt;

					// The table is keyed by the control itself.
					_mControlTargets.Add(ctl, wt);
				}

				// process children
				RecursivelyAddWindowTargets(ctl);
			}
		}
	}
}
