using System;
using System.ComponentModel.Composition;
using LORVIVIO.MapViewer.Overlays.Bugstar.Overlays;

namespace LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions
{
    /// <summary>
    /// Defines the map containers overlay.
    /// </summary>
    [Export(typeof(IOverlayDescription))]
    public class BugstarContainersDescription : OverlayDescription<BugstarContainersOverlay>
    {
        #region Fields
        /// <summary>
        /// The globally unique identifier for the map containers overlay.
        /// </summary>
        private static readonly Guid Id = new Guid("02D123D1-4AE5-4EA9-8892-F5170DEC1ED3");
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BugstarContainersDescription" /> class.
        /// </summary>
        public BugstarContainersDescription()
            : base(
                  Id,
                  "Bugstar Containers",
                  "Bugstar",
                  "Shows the maps (with their associated grids) that are available " +
                  "for a configurable bugstar project.")
        {
        }
        #endregion // Constructor
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions.BugstarContainersDescription {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions {Namespace}
