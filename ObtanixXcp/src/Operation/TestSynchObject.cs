/*
 * Runs each BeginInvoke delegate synchronously on the calling thread and returns null. Invoke
 * neither runs the method nor returns anything but null.
 */
using System;
using System.ComponentModel;

namespace Obtanix.Xcp.Operation {
	internal class TestSynchObject : ISynchronizeInvoke {
		#region ISynchronizeInvoke Members

		public object EndInvoke(IAsyncResult result) {
			return null;
		}

		public object Invoke(Delegate method, object[] args) {
			return null;
		}

		public bool InvokeRequired {
			get { return false; }
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args) {
			method.DynamicInvoke(args);
			return null;
		}

		#endregion
	}
}
