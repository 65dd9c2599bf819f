/*
 * Keeps a Windows Forms tool explorer panel in step with a ToolDocument's online views, their
 * pages and their device applications, and turns the panel's requests into changes to that
 * document. The lazily built panel raises events for view and device actions, and the handlers
 * here update the document, ask the user through message boxes or dialogs, and then redraw through
 * ShowViews, ShowPages and ShowDevices. Views and devices are matched to panel entries by the
 * string form of their names, so every lookup goes from a panel name back to a document object.
 * Culture and localization add-in changes from the static LocalizationProvider also cause a redraw
 * until Dispose detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Controls the visual tool explorer associated with a Tool document.
	/// </summary>
	public class ToolExplorerUIController : IDisposable
	{
		/// <summary>
		/// These two texts serve both as keys in the device image list and as the image key given
		/// to each device, so CreateDeviceImageList, GetDeviceImageKeys and ShowDevices must all
		/// use the same constants.
		/// </summary>
		private const string SidFoundText = "Specification found";
		private const string SidNotFoundText = "Specification not found";

		/// <summary>
		/// Raised with the view that owns the page, so a listener can open a page in the context of
		/// its online view.
		/// </summary>
		public delegate void PageSelectedHandler(IView view, Page page);
		public event PageSelectedHandler EditPageRequested;

		/// <summary>
		/// Raised only when the view that was current in the document is deleted, and it carries
		/// the document's new current view.
		/// </summary>
		public event Action<IView> SelectedViewChanged;

		public ToolExplorerUIController(ToolDocument toolDocument, IWin32Window owner, IServiceProvider serviceProvider, System.Windows.Window wpfOwner)
		{
			// Assigning through the property runs ShowViews at once, which builds the panel and
			// reads CurrentOnlineView, so toolDocument must not be null; the other fields are set
			// only afterwards, but ShowViews does not read them.
			ToolDocument = toolDocument;
			_owner = owner;
			_serviceProvider = serviceProvider;
			_wpfOwner = wpfOwner;

			// The provider's events are static, so these subscriptions keep this controller
			// reachable until Dispose removes them.
			LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
			LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// remove handlers on LocalizationProvider
			LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
			LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Opens a new tool document.
		/// </summary>
		public ToolDocument ToolDocument
		{
			set
			{
				// Replacing the document redraws the views and selects the new document's current
				// online view.
				_toolDocument = value;
				ShowViews(_toolDocument.CurrentOnlineView);
			}
		}

		/// <summary>
		/// Gets the contents of the tool explorer
		/// </summary>
		public Control ContentControl
		{
			get
			{
				return ToolExplorer;
			}
		}

		/// <summary>
		/// Gets the currently selected online view.
		/// </summary>
		public OnlineView SelectedView
		{
			get
			{
				// Resolves the panel's selected name back to an OnlineView by comparing it with
				// the string form of each view's name.
				return GetView(_toolExplorer.SelectedViewName);
			}
		}

		private ToolExplorerPanel ToolExplorer
		{
			get
			{
				// The panel is rebuilt if it was never created or has been disposed, and each
				// rebuild makes a new page controller and wires every handler again on the new
				// instance.
				if (_toolExplorer == null || _toolExplorer.IsDisposed)
				{
					// create tool explorer panel 
					_toolExplorer = new ToolExplorerPanel();

					// create page explorer panel for online pages
					ToolPageExplorer pageExplorer = new ToolPageExplorer();
					_onlinePageExplorer = new PageCollectionUIController(pageExplorer, pageExplorer);
					// Design mode here means the page list lets pages be edited instead of only
					// viewed.
					_onlinePageExplorer.IsDesignMode = true; // design mode is used for pages on ToolExplorer (Online page explorer)

					// use design-mode enabled page collection controller for the collection of pages associated with the current online view
					_onlinePageExplorer.ViewPageRequested += _onlinePageExplorer_EditPageRequested;
					// The page controller's view request is routed to EditPageRequested, so
					// opening a page from the explorer is treated as an edit request.
					_onlinePageExplorer.SharePageRequested += _onlinePageExplorer_SharePageRequested;

					// add the page explorer panel to the tool explorer
					_toolExplorer.AddPageExplorer(pageExplorer);

					// The image list must exist before device image keys are set, because the keys
					// name entries in it.
					_toolExplorer.SetDeviceImages(CreateDeviceImageList());

					// register for view events
					_toolExplorer.SelectedViewChanged += _toolExplorer_SelectedViewChanged;
					_toolExplorer.EditViewRequested += _toolExplorer_EditViewRequested;
					_toolExplorer.NewViewRequested += _toolExplorer_NewViewRequested;
					_toolExplorer.SharedViewRequested += _toolExplorer_SharedViewRequested;
					_toolExplorer.DeleteViewRequested += _toolExplorer_DeleteViewRequested;
					_toolExplorer.ViewNameChanged += _toolExplorer_ViewNameChanged;
					_toolExplorer.LocalizeViewRequested += _toolExplorer_LocalizeViewRequested;

					// register for device events
					_toolExplorer.NewDeviceRequested += _toolExplorer_NewDeviceRequested;
					_toolExplorer.DeleteDeviceRequested += _toolExplorer_DeleteDeviceRequested;
					_toolExplorer.DeviceNameChanged += _toolExplorer_DeviceNameChanged;
					_toolExplorer.DeviceReassociateRequested += _toolExplorer_DeviceReassociateRequested;
					_toolExplorer.SelectedDeviceChanged += _toolExplorer_SelectedDeviceChanged;
					_toolExplorer.LocalizeDeviceRequested += _toolExplorer_LocalizeDeviceRequested;
				}

				return _toolExplorer;
			}
		}

		#endregion

		private ImageList CreateDeviceImageList()
		{
			return new ImageList()
			{
				ColorDepth = ColorDepth.Depth32Bit,
				ImageSize = new Size(16, 16),
				Images = {
					{ SidFoundText, Resources.DocumentOk },
					{ SidNotFoundText, Resources.DocumentError }
				}
			};
		}

		private OnlineView GetView(string viewName)
		{
			return _toolDocument.OnlineViews.Find(
				delegate(OnlineView view)
				{
					// Comparison is ordinal and uses ToString on the view name, the same form that
					// ShowViews gives the panel, so both sides must keep using that form.
					return string.Equals(view.Name.ToString(), viewName);
				});
		}

		private DesignedDeviceApplication GetDevice(string deviceName)
		{
			// The panel's device name is first mapped through the document's GetDeviceName and
			// then used as the index into the selected view's device applications.
			return GetView(_toolExplorer.SelectedViewName).DeviceApplications[_toolDocument.GetDeviceName(deviceName)];
		}

		private void ShowViews(IView viewToSelect)
		{
			List<LocalizedString> viewNames = new List<LocalizedString>();
			List<string> viewImageKeys = new List<string>();

			foreach (OnlineView view in _toolDocument.OnlineViews)
			{
				viewNames.Add(view.Name);
				// The panel receives the string form of each name, which is also the key that
				// GetView later matches.
				viewImageKeys.Add(view.Name.ToString());
			}

			// update views
			ToolExplorer.UpdateViewNames(viewImageKeys);

			// With no view to select, the selection is cleared and the page and device lists are
			// emptied here; when a view is given, only the selected name is set on the panel.
			if(viewToSelect == null)
			{
				// show no pages or devices
				ToolExplorer.SelectedViewName = null;
				ShowPages(null);
				ShowDevices(null);
			}
			else
			{
				// select the current online view
				ToolExplorer.SelectedViewName = viewToSelect.Name.ToString();
			}
		}

		private void ShowPages(OnlineView selectedView)
		{
			PageCollection pages = null;
			if(selectedView != null)
			{
				pages = selectedView.Pages;
			}
			// A null collection leaves the page explorer with nothing to show.
			_onlinePageExplorer.Pages = pages;
		}

		private List<KeyValuePair<string, string>> GetDeviceImageKeys()
		{
			List<KeyValuePair<string, string>> imageKeys = new List<KeyValuePair<string, string>>();

			if (SelectedView != null)
			{
				foreach (DesignedDeviceApplication deviceApp in SelectedView.DeviceApplications)
				{
					// A device without a loaded SID document gets the error image, and one with a
					// document gets the OK image.
					imageKeys.Add(new KeyValuePair<string, string>(deviceApp.Name.ToString(), deviceApp.SidDocument == null ? SidNotFoundText : SidFoundText));
				}
			}

			return imageKeys;
		}

		private void ShowDevices(OnlineView selectedView)
		{
			List<KeyValuePair<string, string>> devices = new List<KeyValuePair<string, string>>();
			List<KeyValuePair<string, string>> deviceImageKeys = new List<KeyValuePair<string, string>>();

			if (selectedView != null)
			{
				foreach (DesignedDeviceApplication deviceApp in selectedView.DeviceApplications)
				{
					// Each entry pairs the device's display name with its SID specification text.
					devices.Add(new KeyValuePair<string, string>(deviceApp.Name.ToString(), deviceApp.SidDescription.SidSpecification));
					deviceImageKeys.Add(new KeyValuePair<string, string>(deviceApp.Name.ToString(), deviceApp.SidDocument == null ? SidNotFoundText : SidFoundText));
				}
			}

			// update devices and their image keys
			ToolExplorer.UpdateDevices(devices);
			ToolExplorer.UpdateDeviceImageKeys(deviceImageKeys);

			// update device editing controls
			_toolExplorer.AllowDeviceEditing(!string.IsNullOrEmpty(_toolExplorer.SelectedDeviceName), LocalizationProvider.AddInAssigned);
		}

		private ISidDocument SelectSidDocument()
		{
			// The wait cursor is put back in the finally block, whether the dialog returns, is
			// cancelled or throws.
			_toolExplorer.Cursor = Cursors.WaitCursor;
			try
			{
				// display Sid specification selection window
				SidSpecSelectorView view = new SidSpecSelectorView();
				view.Owner = _wpfOwner;
				SidSpecSelectorViewModel viewModel = new SidSpecSelectorViewModel(_serviceProvider, view);
				view.DataContext = viewModel;

				// ShowDialog on the WPF window returns a nullable bool, and only an explicit false
				// result leads to a null return here.
				if (false != view.ShowDialog())
				{
					return viewModel.SidDocument;
				}
				else
				{
					return null;
				}
			}
			catch (FormatException)
			{
				// A FormatException while choosing the file is shown to the user and turned into a
				// null result, which callers treat as no selection.
				MessageBox.Show(_toolExplorer, "Error: unable to open SID file. Check the diagnostics log for more information.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return null;
			}
			finally
			{
				_toolExplorer.Cursor = Cursors.Default;
			}
		}

		private void SidFileDirectoriesChanged(List<string> directories)
		{
			ShowDevices(SelectedView);
		}

		private void _toolExplorer_NewViewRequested()
		{
			// The new view is passed to ShowViews so the panel selects it straight away.
			OnlineView view = _toolDocument.AddOnlineView();
			ShowViews(view);
		}

		private void _toolExplorer_SharedViewRequested(string viewName)
		{
			// The named view is passed to AddOnlineView, and the view this returns is then
			// selected in the panel.
			OnlineView view = _toolDocument.AddOnlineView(GetView(viewName));
			ShowViews(view);
		}

		private void _toolExplorer_DeleteViewRequested(string viewName)
		{
			// Deletion is refused while only one online view is left, so the document never ends
			// up with none.
			if (_toolDocument.OnlineViews.Count == 1)
			{
				MessageBox.Show(_toolExplorer, "You must have a minimum of one online view.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			DialogResult result = MessageBox.Show(
				_toolExplorer,
				string.Format("View \"{0}\" and all of its pages and components will be deleted permanently. Are you sure you want to do this?", viewName),
				Application.ProductName,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning,
				MessageBoxDefaultButton.Button1);

			// Only an explicit No cancels, and any other result goes on to delete.
			if (result == DialogResult.No)
			{
				return;
			}

			OnlineView view = GetView(viewName);
			// The current view is read before removal, so the comparison below can tell whether
			// the deleted view was the one on display.
			IView currentView = _toolDocument.CurrentOnlineView;
			_toolDocument.RemoveOnlineView(view);

			// show another view if the deleted view was the currently displayed view
			if (view == currentView)
			{
				if (SelectedViewChanged != null)
				{
					SelectedViewChanged(_toolDocument.CurrentOnlineView);
				}
			}

			// The panel is always redrawn from the document's current view, which replaces the
			// deleted one when that one was current.
			ShowViews(_toolDocument.CurrentOnlineView);
		}

		private void _toolExplorer_ViewNameChanged(string oldName, string newName, out bool cancel)
		{
			OnlineView view = GetView(oldName);
			// The document decides whether the name is free; setting cancel tells the panel to
			// reject the edit it has just made.
			cancel = !_toolDocument.AllowViewNameChange(view, new LocalizedString(newName));
			if (!cancel)
			{
				view.Name = new LocalizedString(newName);
			}
			else
			{
				MessageBox.Show(_toolExplorer, string.Format("Another online view is already named \"{0}\". Please try a different name.", newName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void _toolExplorer_LocalizeViewRequested(string viewName)
		{
			// request localized name from the user
			OnlineView view = GetView(viewName);
			// A copy is edited so the view keeps its old name unless the new one passes the
			// uniqueness check.
			LocalizedString localizedViewName = new LocalizedString(view.Name);
			using (EditLocalizedNameDialog dialog = new EditLocalizedNameDialog("View Name", localizedViewName))
			{
				dialog.ShowDialog(_owner);
				// The dialog's name is read whatever the dialog result is.
				localizedViewName = dialog.LocalizedName;
			}

			// update name on page
			if (!_toolDocument.AllowViewNameChange(view, localizedViewName))
			{
				MessageBox.Show(_toolExplorer, string.Format("Another online view is already named \"{0}\". Please try a different name.", localizedViewName.DefaultText), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				view.Name = localizedViewName;
				ShowViews(_toolDocument.CurrentOnlineView);
			}
		}

		private void _toolExplorer_EditViewRequested(string viewName)
		{
			OnlineView view = GetView(viewName);
			// The edited view becomes the document's current view before its first page is passed
			// to listeners.
			_toolDocument.CurrentOnlineView = view;

			IEnumerator<Page> enumerator = view.Pages.GetEnumerator();
			enumerator.MoveNext();
			EditPageRequested(view, enumerator.Current);
		}

		private void _toolExplorer_SelectedViewChanged(string viewName)
		{
			// Removing the handler from every view before adding it to the selected one keeps it
			// from being attached twice and stops changes in other views from refreshing the
			// panel.
			foreach (OnlineView onlineView in _toolDocument.OnlineViews)
			{
				onlineView.DeviceApplications.ToolDevicePropertyChanged -= ToolDevicePropertyChanged;
			}

			// View editing is allowed only when a view name is selected, and the localization flag
			// is passed along.
			_toolExplorer.AllowViewEditing(!string.IsNullOrEmpty(viewName), LocalizationProvider.AddInAssigned);

			OnlineView view = GetView(viewName);

			ShowPages(view);
			ShowDevices(view);

			if (view != null)
			{
				view.DeviceApplications.ToolDevicePropertyChanged += ToolDevicePropertyChanged;
			}
		}

		private void _onlinePageExplorer_EditPageRequested(Page page)
		{
			// Nothing is raised if there is no listener or no view is selected.
			if (EditPageRequested != null && SelectedView != null)
			{
				EditPageRequested(SelectedView, page);
			}
		}

		private void _onlinePageExplorer_SharePageRequested(Page page)
		{
			SharingSelectionDialog dialog = new SharingSelectionDialog(page, _toolDocument);
			using (dialog)
			{
				dialog.ShowDialog();
			}
		}

		private void _toolExplorer_NewDeviceRequested()
		{
			// A null result from the selection dialog means nothing is added.
			ISidDocument sidDocument = SelectSidDocument();
			if (sidDocument != null)
			{
				// The device is added through the document, not the selected view, and then the
				// selected view's device list is redrawn.
				_toolDocument.AddDevice(sidDocument);
				ShowDevices(SelectedView);
			}
		}

		private void _toolExplorer_DeleteDeviceRequested(string deviceName)
		{
			// The count comes from the selected view, and deletion is refused when that view has
			// only one device.
			if (GetView(_toolExplorer.SelectedViewName).DeviceApplications.Count == 1)
			{
				MessageBox.Show(_toolExplorer, "You must have a minimum of one device in your tool.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			
			DialogResult result = MessageBox.Show(
				_toolExplorer,
				string.Format("All components associated with {0} will be invalid and cannot be re-associated with another device. Are you sure you want to do this?", deviceName),
				Application.ProductName,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning,
				MessageBoxDefaultButton.Button1);

			if (result == DialogResult.Yes)
			{
				// The panel name is mapped through GetDeviceName and removed at document level;
				// only an explicit Yes goes on to this removal.
				_toolDocument.RemoveDevice(_toolDocument.GetDeviceName(deviceName));
				ShowDevices(SelectedView);
			}
		}

		private void _toolExplorer_DeviceReassociateRequested(string deviceName)
		{
			ISidDocument sidDocument = SelectSidDocument();
			if (sidDocument != null)
			{
				// The new SID document is set through the selected view, whose PropertyChanged
				// handler may also redraw the image keys.
				SelectedView.SetDeviceSidDocument(GetDevice(deviceName), sidDocument);
				ShowDevices(SelectedView);
			}
		}

		private void _toolExplorer_DeviceNameChanged(string oldName, string newName, out bool cancel)
		{
			// A name is accepted only when GetDeviceName finds no device for it in the document.
			if (_toolDocument.GetDeviceName(newName) == null)
			{
				GetDevice(oldName).Name.LocalizedName = new LocalizedString(newName);
				cancel = false;
			}
			else
			{
				MessageBox.Show(_toolExplorer, "Device names must be unique", "Device Rename Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				cancel = true;
			}
		}

		private void _toolExplorer_LocalizeDeviceRequested(string deviceName)
		{
			// request localized name from the user
			DesignedDeviceApplication deviceApp = GetDevice(deviceName);
			// The current localized name is copied so the device is only changed after the checks
			// below.
			LocalizedString localizedDeviceName = new LocalizedString(deviceApp.Name.LocalizedName);
			using (EditLocalizedNameDialog dialog = new EditLocalizedNameDialog("Device Name", localizedDeviceName))
			{
				dialog.ShowDialog(_owner);
				localizedDeviceName = dialog.LocalizedName;
			}
			
			// check to see if new name is same as old name
			if (deviceApp.Name.Equals(localizedDeviceName)) {
				return;
			}

			// update name on page
			if (_toolDocument.GetDeviceName(localizedDeviceName.DefaultText) == null)
			{
				deviceApp.Name.LocalizedName = localizedDeviceName;
				// The redraw uses the document's current view, not the panel's selected view.
				ShowDevices(_toolDocument.CurrentOnlineView);
			}
			else
			{
				MessageBox.Show(_toolExplorer, string.Format("Another device is already named \"{0}\". Please try a different name.", localizedDeviceName.DefaultText), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void _toolExplorer_SelectedDeviceChanged(string deviceName)
		{
			_toolExplorer.AllowDeviceEditing(!string.IsNullOrEmpty(deviceName), LocalizationProvider.AddInAssigned);
		}

		private void ToolDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change to the SidDocument property refreshes the image keys, since that alone
			// decides between the found and not-found images.
			if (e.PropertyName.Equals("SidDocument"))
			{
				ToolExplorer.UpdateDeviceImageKeys(GetDeviceImageKeys());
			}
		}

		private void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
		{
			// The views are redrawn first and then the devices, so the new culture or add-in state
			// shows in both lists.
			ShowViews(_toolDocument.CurrentOnlineView);
			ShowDevices(_toolDocument.CurrentOnlineView);
		}

		private void LocalizationProvider_CurrentCultureChanged(CultureInfo culture)
		{
			ShowViews(_toolDocument.CurrentOnlineView);
			ShowDevices(_toolDocument.CurrentOnlineView);
		}

		private ToolDocument _toolDocument;
		/// <summary>
		/// Stays null until the ToolExplorer property first builds the panel, so members that use
		/// this field directly rely on that property having been read first.
		/// </summary>
		private ToolExplorerPanel _toolExplorer = null;
		/// <summary>
		/// Recreated together with the panel, and it drives the page list of whichever view is
		/// selected.
		/// </summary>
		private PageCollectionUIController _onlinePageExplorer;
		private IWin32Window _owner;

		private readonly IServiceProvider _serviceProvider;
		private readonly System.Windows.Window _wpfOwner;
	}
}
