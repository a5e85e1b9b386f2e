using System;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.MapViewer.Overlays.Bugstar.Overlays;

namespace LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions
{
    /// <summary>
    /// Defines the bugs in search overlay.
    /// </summary>
    [Export(typeof(IOverlayDescription))]
    public class BugsInSearchDescription : OverlayDescription<BugsInSearchOverlay>
    {
        #region Fields
        /// <summary>
        /// The globally unique identifier for the bugs in search overlay.
        /// </summary>
        private static readonly Guid Id = new Guid("E795FAAD-BCBE-4627-934E-1E3666B49EAB");
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BugsInSearchDescription" /> class.
        /// </summary>
        public BugsInSearchDescription()
            : base(
                  Id,
                  "Bugs in Search",
                  "Bugstar",
                  "Shows the location of bugs from a specific bugstar search.")
        {
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions.BugsInSearchDescription {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions {Namespace}
