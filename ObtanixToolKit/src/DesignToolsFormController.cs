/*
 * Coordinates the design tools form by building three panel controllers over the form's controls
 * when constructed, then creating the tool explorer and settings explorer lazily the first time a
 * different tool document is assigned. Assigning a document points both explorers at it and makes
 * its current online view the edited view. Page-edit requests from either explorer, and view
 * selections from the tool explorer, are forwarded to the application-wide
 * ToolDesignViewController. Dispose releases every child controller that exists and drops the form
 * reference.
 */
namespace Obtanix.ToolKit
{
   using System;
   using System.Windows.Forms;
   using System.Drawing.Design;
   using System.Windows;

   using Obtanix.ToolKit.Tool;
   using System.ComponentModel.Design;
   using Obtanix.ToolKit.Design;

   /// <summary>
   /// Controller to encapsulate the logic involved with the design tools
   /// </summary>
   public class DesignToolsFormController : IDisposable
   {
      /// <summary>
      /// Cleared in Dispose; the View setter and the explorer-creation methods use it, so they
      /// require the controller not to be disposed.
      /// </summary>
      DesignToolsForm _designToolsForm;

      /// <summary>
      /// The panel for the tool properties.
      /// </summary>
      ToolPropertiesEditorPanelController _toolPropertiesEditorPanelController;
      /// <summary>
      /// The property grid for the properties on the components.
      /// </summary>
      ComponentPropertiesGridController _componentPropertiesGridController;
      /// <summary>
      /// The components panel for the components on the tool.
      /// </summary>
      ComponentsPanelController _componentsPanelController;
      ToolDocument _toolDocument;
      /// <summary>
      /// Null until the first ToolDocument assignment creates it; Dispose skips it while null.
      /// </summary>
      ToolExplorerUIController _toolExplorerUI;
      SettingsExplorerUIController _settingsExplorerUI;

      /// <summary>
      /// Kept only so the explorers created later can be given the same service provider and WPF
      /// owner.
      /// </summary>
      readonly IServiceProvider _serviceProvider;
      readonly Window _wpfOwner;

      /// <summary>
      /// Constructs a new controller.
      /// </summary>
      /// <param name="designToolsForm">Design Tools form to control.</param>
      /// <param name="toolDocument">The tool document</param>
      public DesignToolsFormController(DesignToolsForm designToolsForm, ToolDocument toolDocument, System.Windows.Forms.Control rootDesignerView, IServiceProvider serviceProvider, System.Windows.Window owner)
      {
         // The toolDocument argument goes only to the tool properties and components panel
         // controllers; _toolDocument stays null, so the ToolDocument getter returns null until
         // the setter runs.
         _designToolsForm = designToolsForm;

         _toolPropertiesEditorPanelController = new ToolPropertiesEditorPanelController(_designToolsForm.ToolPropertiesEditorPanel, toolDocument, _designToolsForm);
         _componentPropertiesGridController = new ComponentPropertiesGridController(_designToolsForm.ComponentPropertyGrid, _designToolsForm.SelectNextComponentLinkLabel);
         _componentsPanelController = new ComponentsPanelController(_designToolsForm.ComponentsPanel, rootDesignerView, toolDocument, serviceProvider);

         _serviceProvider = serviceProvider;
         _wpfOwner = owner;
      }

      public void Dispose()
      {
         // Each child is disposed and then set to null, so a second Dispose call finds nothing
         // left to release.
         if (_toolPropertiesEditorPanelController != null)
         {
            _toolPropertiesEditorPanelController.Dispose();
            _toolPropertiesEditorPanelController = null;
         }
         if (_componentPropertiesGridController != null)
         {
            _componentPropertiesGridController.Dispose();
            _componentPropertiesGridController = null;
         }
         if (_componentsPanelController != null)
         {
            _componentsPanelController.Dispose();
            _componentsPanelController = null;
         }
         if (_toolExplorerUI != null)
         {
            _toolExplorerUI.Dispose();
            _toolExplorerUI = null;
         }
         if (_settingsExplorerUI != null)
         {
            _settingsExplorerUI.Dispose();
            _settingsExplorerUI = null;
         }

         _designToolsForm = null;
      }

      /// <summary>
      /// Gets/sets the view that is currently being modified.
      /// </summary>
      public IView View
      {
         get
         {
            // The edited view is held by the components panel controller, not by this class.
            return _componentsPanelController.View;
         }
         set
         {
            // The caption is empty when the view is null or already disposed; otherwise it shows
            // the view's name.
            _designToolsForm.SetCurrentViewText(value == null || value.IsDisposed ? String.Empty : value.Name.ToString());
            _componentsPanelController.View = value;
         }
      }

      /// <summary>
      /// Adds a selection service to the property grid to display properties of selected components
      /// </summary>
      /// <param name="selectionService">The selection service containing the selected components.</param>
      public void AddSelectionService(ISelectionService selectionService)
      {
         _componentPropertiesGridController.AddSelectionService(selectionService);
      }

      /// <summary>
      /// The components panel controller itself serves as the toolbox service.
      /// </summary>
      public IToolboxService GetIToolboxService() { return _componentsPanelController; }

      public ToolDocument ToolDocument
      {
         get
         {
            return _toolDocument;
         }
         set
         {
            // Reassigning the same reference returns here, so the explorers are not updated again.
            if (this._toolDocument == value)
            {
               return;
            }

            _toolDocument = value;

            // On the first assignment the explorers are built with the new document and then also
            // receive it through the assignments below.
            if (_toolExplorerUI == null)
            {
               AddToolExplorer();
            }

            if (_settingsExplorerUI == null)
            {
               AddSettingsExplorer();
            }

            _toolExplorerUI.ToolDocument = _toolDocument;

            // The new document must be non-null here, since its CurrentOnlineView is read; setting
            // View also updates the form caption.
            View = _toolDocument.CurrentOnlineView;

            _settingsExplorerUI.ToolDocument = _toolDocument;
         }
      }

      private void AddSettingsExplorer()
      {
         this._settingsExplorerUI = new SettingsExplorerUIController(_toolDocument, _designToolsForm, _serviceProvider, _wpfOwner);

         this._settingsExplorerUI.EditPageRequested += EditPageRequested;

         // Layout is suspended while docking and padding are set, and ResumeLayout(true) then
         // performs a single layout pass.
         _designToolsForm.SuspendLayout();
         {
            this._settingsExplorerUI.ContentControl.Dock = DockStyle.Fill;
            this._settingsExplorerUI.ContentControl.Padding = new Padding(0, 10, 0, 0);
            _designToolsForm.AddSettingsExplorerPanel(_settingsExplorerUI.ContentControl);
         }
         _designToolsForm.ResumeLayout(true);
      }

      private void AddToolExplorer()
      {
         // The tool explorer subscribes to two events, whereas the settings explorer subscribes
         // only to EditPageRequested.
         this._toolExplorerUI = new ToolExplorerUIController(_toolDocument, _designToolsForm, _serviceProvider, _wpfOwner);

         this._toolExplorerUI.EditPageRequested += EditPageRequested;
         this._toolExplorerUI.SelectedViewChanged += _toolExplorerUI_SelectedViewChanged;

         _designToolsForm.SuspendLayout();
         {
            this._toolExplorerUI.ContentControl.Dock = DockStyle.Fill;
            this._toolExplorerUI.ContentControl.Padding = new Padding(0, 10, 0, 0);
            _designToolsForm.AddToolExplorerPanel(_toolExplorerUI.ContentControl);
         }
         _designToolsForm.ResumeLayout(true);
      }

      void _toolExplorerUI_SelectedViewChanged(IView view)
      {
         // The design view controller is looked up on every event; if none is registered, the
         // selection is ignored.
         var designViewController = (ToolDesignViewController)ToolKitApplication.Singleton.GetService(typeof(ToolDesignViewController));
         if (designViewController != null)
         {
            designViewController.ActivateDesignView(view);
         }
      }

      /// <summary>
      /// Shared by both explorers, so a page-edit request from either one opens the same page in
      /// the design view.
      /// </summary>
      private void EditPageRequested(IView view, Page page)
      {
         var designViewController = (ToolDesignViewController)ToolKitApplication.Singleton.GetService(typeof(ToolDesignViewController));
         if (designViewController != null)
         {
            designViewController.GoToPage(view, page);
         }
      }
   }
}
