namespace LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails
{
    /// <summary>
    /// The details of the overlay: its project and the mission whose bugs are shown.
    /// </summary>
    public partial class BugsInMissionDetails
    {
        #region Constructor
        public BugsInMissionDetails()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails.BugsInMissionDetails {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails {Namespace}
