/*
 * Shows loaded log files in a profile window. The constructor builds a view model from the file
 * names and component view models and sets it as the data context before the XAML loads. The
 * window's closing event is forwarded to that view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.UniversalLog.ViewModel;
using System.ComponentModel;
using LORVIVIO.UniversalLog.DefaultViewer;

namespace LORVIVIO.UniversalLog.DefaultViewer
{
    /// <summary>
    /// Interaction logic for DefaultProfileViewer.xaml 
    /// </summary>
    public partial class DefaultProfileViewer : Window
    {
        #region Members
        private DefaultProfileViewerViewModel viewModel;
        #endregion // Members

        #region Constructor(s)
        public DefaultProfileViewer(List<String> filenames, List<UniversalLogComponentViewModel> viewModels)
        {
            // Building the view model also replaces the static GlobalViewModels list on
            // UniversalLogProfileGraphViewModel with these view models, so opening another viewer
            // changes it for every profile graph.
            viewModel = new DefaultProfileViewerViewModel(filenames, viewModels);
            // The context is set before InitializeComponent, so bindings created while the XAML
            // loads resolve against the view model straight away.
            DataContext = viewModel;

            InitializeComponent();
        }
        #endregion // Constructor(s)

        #region Window Event Handlers
        /// <summary>
        /// Called when the main window is closing
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void DefaultGraphWindow_Closing(object sender, CancelEventArgs e)
        {
            // The close is never cancelled here; the view model is only told that the window is
            // going away.
            viewModel.OnClosing();
        }
        #endregion // Window Event Handlers

    }

}
