namespace LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails
{
    /// <summary>
    /// The details of the overlay: its project and the group whose bugs are shown, by bug or by container.
    /// </summary>
    public partial class BugsInGroupDetails
    {
        #region Constructor
        public BugsInGroupDetails()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails.BugsInGroupDetails {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.OverlayDetails {Namespace}
