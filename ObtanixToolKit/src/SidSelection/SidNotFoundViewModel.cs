/*
 * Backs a dialog shown when a SID identifier cannot be resolved. Browse opens a SidBrowseDialog
 * for that identifier and passes its outcome to the owner through the setDialogResult callback.
 * The chosen document is then read through SidDocument, which delegates to the browse dialog, so
 * it can only be read after Browse has run.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    class SidNotFoundViewModel : DependencyObject
    {
        #region Fields

        /// <summary>
        /// Null until Browse runs, and each Browse call replaces it with a new dialog.
        /// </summary>
        private SidBrowseDialog _browseDialog;
        private readonly ApplicationIdentifier _sidIdentifier;
        private readonly Window _parentWindow;
        private readonly Action<bool> _setDialogResult;
        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructor

        public SidNotFoundViewModel(ApplicationIdentifier sidIdentifier, Window parentWindow, IServiceProvider serviceProvider, Action<bool> setDialogResult)
        {
            _sidIdentifier = sidIdentifier;
            _parentWindow = parentWindow;
            _setDialogResult = setDialogResult;
            _serviceProvider = serviceProvider;
            Title = "ToolKit";
        }

        #endregion

        #region Properties

        public ISidDocument SidDocument
        {
            get { return _browseDialog.SidDocument; }
        }

        public String Title { get; private set; }

        public String SidIdentifier
        {
            get { return _sidIdentifier.ToString(); }
        }

        #endregion

        #region Public Methods

        public bool CanBrowse()
        {
            return true;
        }

        public void Browse()
        {
            _browseDialog = new SidBrowseDialog(_sidIdentifier, _serviceProvider);
            bool success;

            try
            {
                success = _browseDialog.ShowDialog(_parentWindow);
            }
            catch (Exception ex)
            {
                // On an exception the error is traced and shown to the user, and the owner's
                // result callback is not invoked, so the surrounding dialog gets no result from
                // this attempt.
                Trace.WriteLine("SidNotFoundForm:  Sid Creation Error\n" + ex.ToString());
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            _setDialogResult(success);
        }

        #endregion

    }
}
