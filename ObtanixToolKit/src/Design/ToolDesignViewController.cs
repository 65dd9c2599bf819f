/*
 * Routes a request to show a view, and optionally a page, either to the main design surface for
 * online views or to the settings editor for any other view. The controller is built around either
 * a Windows Forms form or a WPF window, and registers itself as a service on the application
 * singleton until Dispose removes it. GoToPage and ActivateMainForm both go through
 * ActivateDesignView, which records the current online view on the tool document and brings the
 * main window forward.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Tool = Obtanix.ToolKit.Tool;
using Settings = Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Class for switching between designs view (online and offline) based on the view passed in.
    /// </summary>
    public class ToolDesignViewController : IDisposable
    {
        Form _mainForm;
        Window _mainWindow;
        Tool.ToolDocument _toolDocument;
        IPagesService _pagesService;
        IDesignToolsFormService _designToolsFormService;

        /// <summary>
        /// Windows Forms variant: _mainWindow stays null, so ActivateDesignView falls through to
        /// the form branch.
        /// </summary>
        public ToolDesignViewController(Form mainForm, IPagesService pagesService, IDesignToolsFormService designToolsFormService, Tool.ToolDocument toolDocument)
        {
            _mainForm = mainForm;
            _toolDocument = toolDocument;
            _pagesService = pagesService;
            _designToolsFormService = designToolsFormService;
            ToolKitApplication.Singleton.AddService( typeof( ToolDesignViewController ), this );
        }

        /// <summary>
        /// WPF variant: _mainForm stays null, and ActivateDesignView uses the window.
        /// </summary>
        public ToolDesignViewController(Window mainWindow, IPagesService pagesService, IDesignToolsFormService designToolsFormService, Tool.ToolDocument toolDocument)
        {
            _mainWindow = mainWindow;
            _toolDocument = toolDocument;
            _pagesService = pagesService;
            _designToolsFormService = designToolsFormService;
            ToolKitApplication.Singleton.AddService(typeof(ToolDesignViewController), this);
        }

        public void Dispose()
        {
            // Undoes the registration made by either constructor.
            ToolKitApplication.Singleton.RemoveService( typeof( ToolDesignViewController ), true );
        }

        public void GoToPage( Tool.IView view, Tool.Page page )
        {
            // An online view is activated first so the document's current online view is set
            // before the pages service navigates.
            if ( view is Obtanix.ToolKit.Tool.OnlineView )
            {
                ActivateDesignView( view );
                _pagesService.GoToPage( page );
            }
            else
            {
                // Any other view is given to the design tools form controller, then passed with
                // the page to the settings editor; a view that is not a SettingsView reaches the
                // editor as null from the as cast.
                _designToolsFormService.GetDesignToolsFormController().View = view;
                Settings.SettingsManagerService settingsManagerService = (Settings.SettingsManagerService)ToolKitApplication.Singleton.GetService( typeof( Settings.SettingsManagerService ) );
                settingsManagerService.DesignSettingsEditor( view as Settings.SettingsView, page );
            }
        }

        public void ActivateDesignView( Tool.IView view )
        {
            // A null view takes this branch: it clears CurrentOnlineView and still brings the main
            // window or form to the front.
            if ( view == null || view is Obtanix.ToolKit.Tool.OnlineView )
            {
                this._toolDocument.CurrentOnlineView = view as Obtanix.ToolKit.Tool.OnlineView; 
                // The window is checked before the form; with neither set, only the current view
                // changes.
                if ( _mainWindow != null )
                {
                    _mainWindow.Activate();
                }
                else if ( _mainForm != null )
                {
                    _mainForm.Activate();
                }
            }
            else
            {
                Settings.SettingsManagerService settingsManagerService = (Settings.SettingsManagerService)ToolKitApplication.Singleton.GetService( typeof( Settings.SettingsManagerService ) );
                settingsManagerService.DesignSettingsEditor( view as Settings.SettingsView );
            }
        }

        public void ActivateMainForm()
        {
            // Re-activates the view that is already current, so the main window comes forward
            // without changing the view; with no current view this takes the null branch.
            this.ActivateDesignView(_toolDocument.CurrentOnlineView);
        }
    }
}
