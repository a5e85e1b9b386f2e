using LORVIVIO.Editor;
using LORVIVIO.MapViewer.Overlays;

namespace MapViewer
{
    /// <summary>
    /// An overlay open in the main window, with whether its details are shown.
    /// </summary>
    public class OverlayDocumentViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        private bool _showDetails;
        #endregion // Fields

        #region Constructor
        public OverlayDocumentViewModel(Overlay overlay)
        {
            this.Overlay = overlay;
            _showDetails = true;
        }
        #endregion // Constructor

        #region Properties
        public Overlay Overlay { get; private set; }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set { SetProperty(ref _showDetails, value, "ShowDetails"); }
        }
        #endregion // Properties
    } // MapViewer.OverlayDocumentViewModel {Class}
} // MapViewer {Namespace}
