namespace LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails
{
    /// <summary>
    /// The details of the overlay: its project and the search whose bugs are shown.
    /// </summary>
    public partial class BugsInSearchDetails
    {
        #region Constructor
        public BugsInSearchDetails()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails.BugsInSearchDetails {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails {Namespace}
