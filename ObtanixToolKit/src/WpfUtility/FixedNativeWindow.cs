using System;
using System.Windows.Forms.Integration;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// Implements using windows form paradigm a check that resets a windows forms fall off focus.
    /// </summary>
    internal class FixedNativeWindow : NativeWindow
    {
        /// <summary>
        /// WM_ACTIVATEAPP (0x001C) is sent when activation moves to or from another application.
        /// </summary>
        private const int WM_ACTIVATEAPP = 28;
        private FixedWindowsFormsHost _fixedWindowsFormsHost;
        /// <summary>
        /// The last focused child seen, kept so it can still be checked at an activation where the
        /// host reports no focused child.
        /// </summary>
        private System.Windows.Forms.Control _cachedFocusedControl;

        public FixedNativeWindow(FixedWindowsFormsHost host)
        {
            _fixedWindowsFormsHost = host;
        }

        /// <summary>
        /// The work horse of the process.  WndProc is the window procedure and this method intercepts WM_ACTIVATEAPP events.
        /// This method effectively forces windows 
        /// forms to check to see if something in the windows form collection has fallen out of focus and checks and resets
        /// the focused control if it has to.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // On each application activation change, the host's focused child is captured and then
            // cleared if it no longer lies inside the hosted control tree. This happens before
            // base.WndProc, so the default handling sees the corrected field.
            if (m.Msg == WM_ACTIVATEAPP)
            {
                //Get focused child of windows forms host.
                System.Windows.Forms.Control focusedChild = GetFocusedChild();

                if (focusedChild != null)
                {
                    //Cache the control for later in case it fall out of focus
                    _cachedFocusedControl = focusedChild;

                    //Ensure that once the control is removed we nullify its focus.
                    System.Windows.Forms.Control parentControl = _cachedFocusedControl.Parent;
                    if (parentControl != null)
                    {
                        parentControl.ControlRemoved += new ControlEventHandler(ControlRemoved);
                    }
                }

                // The check uses the cached control even when nothing is focused now, so a control
                // removed since an earlier activation is still cleared.
                CheckAndResetFocusedChildIfNecessary(_cachedFocusedControl);

                focusedChild = null;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// This method ensures that the focused control is null if the control has been removed from the control collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ControlRemoved(object sender, ControlEventArgs e)
        {
            System.Windows.Forms.Control parentControl = sender as System.Windows.Forms.Control;
            System.Windows.Forms.Control children = parentControl.Parent;

            if (children != null)
            {
                children.ControlRemoved -= new ControlEventHandler(ControlRemoved);
            }

            CheckAndResetFocusedChildIfNecessary(parentControl);
        }

        #region Private Methods

        /// <summary>
        /// Leverages private multi dereferenced variables to get the focused child of this windows forms host.
        /// </summary>
        /// <returns>
        /// The direct focused child of the windows forms host or NULL if there is none.
        /// </returns>
        private System.Windows.Forms.Control GetFocusedChild()
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // the lookup is made on the host's base type.
            Type windowsFormsHostType = _fixedWindowsFormsHost.GetType().BaseType;
            System.Windows.Forms.Control control = null;

            FieldInfo focusChild = windowsFormsHostType.GetField("_focusedChild", BindingFlags.Instance | BindingFlags.NonPublic);

            // If the private field is not found, null is returned and no reset takes place.
            if (focusChild != null)
            {
                //Bad, bad, bad the following line is BAD!! This is significant however because it fixes a 
                //problem that Microsoft was not interesting in fixing.  In order to keep this class in sync with
                //Microsoft's windows forms host, we should continue to watch to ensure that this chain of dereferences doesn't change.
                control = focusChild.GetValue(_fixedWindowsFormsHost) as System.Windows.Forms.Control;

            }

            return control;

        }

        /// <summary>
        /// Using internal dereferenced fields, this functions checks to see if the windows forms host contains the control
        /// that is being pass in.
        /// </summary>
        /// <param name="focusedControl"></param>
        /// <returns>
        /// True if the windows forms host contains the control, false otherwise.
        /// </returns>
        private bool IsFocusedControlContained(System.Windows.Forms.Control focusedControl)
        {
            Type typeOfWinFormsHost = _fixedWindowsFormsHost.GetType().BaseType;
            object hostContainer = null;
            System.Windows.Forms.Control hostedControl = null;

            //Not used but left here to remember that it is private and we can't get it
            FieldInfo focusedChild = typeOfWinFormsHost.GetField("_focusedChild", BindingFlags.Instance | BindingFlags.NonPublic);
            // The chain runs from the host through _hostContainerInternal to its _child, which is
            // the root of the hosted Windows Forms tree.
            FieldInfo hostContainerInternalField = typeOfWinFormsHost.GetField("_hostContainerInternal", BindingFlags.Instance | BindingFlags.NonPublic);

            FieldInfo childField = null;

            //Horribly bad first to get the underlying host container which is a private nested class inside windows forms host
            hostContainer = hostContainerInternalField.GetValue(_fixedWindowsFormsHost);


            Type hostContainerType = hostContainer.GetType();

            //Then we find the children field in the nested class
            childField = hostContainerType.GetField("_child", BindingFlags.Instance | BindingFlags.NonPublic);

            //And we use this line to get the actual value which is set by the host
            hostedControl = childField.GetValue(hostContainer) as System.Windows.Forms.Control;

            //Knowing this is the last in the chain, we can use the contains method of the control to tell if we still  have focus.
            return hostedControl.Contains(focusedControl);
        }

        /// <summary>
        /// Resets the focused child if the focused child no longer has focus in the windows forms host.
        /// </summary>
        /// <param name="focusedControl">
        /// The focused control that we need to ensure is removed.
        /// </param>
        private void CheckAndResetFocusedChildIfNecessary(System.Windows.Forms.Control focusedControl)
        {
            // The field is cleared only for a non-null control that has left the hosted tree.
            // Clearing it leaves the host with no focused-child reference to a control outside
            // that tree.
            if (focusedControl != null && !IsFocusedControlContained(focusedControl))
            {
                Type windowsFormsHostType = _fixedWindowsFormsHost.GetType().BaseType;


                FieldInfo focusChild = windowsFormsHostType.GetField("_focusedChild", BindingFlags.Instance | BindingFlags.NonPublic);

                //Finally do the reset of the focused child to null since it now has fallen out of focus.
                focusChild.SetValue(_fixedWindowsFormsHost, null);

            }
        }

        #endregion
    }
}
