namespace LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails
{
    /// <summary>
    /// The details of the overlay: its project and the map whose containers are outlined.
    /// </summary>
    public partial class BugstarContainersDetails
    {
        #region Constructor
        public BugstarContainersDetails()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails.BugstarContainersDetails {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails {Namespace}
