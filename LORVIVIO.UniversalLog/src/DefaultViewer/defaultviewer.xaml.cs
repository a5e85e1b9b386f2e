using System.Windows.Controls;
using LORVIVIO.UniversalLog.DefaultViewer;
using LORVIVIO.Base.Logging.Universal;
using System.Windows;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.DefaultViewer
{
    public partial class DefaultViewer : UserControl
    {
        #region Events
        #region SelectionChanged
        /// <summary>
        /// Event raised when the selection in the log tree changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        #endregion // SelectionChanged
        #endregion // Events

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public DefaultViewer()
        {
            InitializeComponent();
            DefaultViewerViewModel viewModel = new DefaultViewerViewModel();
            // The view model keeps a back reference to this control.
            viewModel.OwnerControl = this;
            DataContext = viewModel;
        }
        #endregion // Constructors

        #region X Binding Event Handling
        /// <summary>
        /// Selection changed handler; forwards the change to subscribers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UniversalLogControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event field is null while nothing is subscribed. The original sender and
            // arguments are passed on unchanged, so subscribers see the source of the change, not
            // this viewer.
            if(null != SelectionChanged)
                SelectionChanged(sender, e);
        }
        #endregion // X Binding Event Handling
    } // DefaultViewer class
} // LORVIVIO.UniversalLog.DefaultViewer namespace
