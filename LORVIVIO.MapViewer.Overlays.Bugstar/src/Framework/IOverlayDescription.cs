using System;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// Describes a kind of overlay the map viewer can add; overlay plug-ins export one for each
    /// kind through MEF.
    /// </summary>
    public interface IOverlayDescription
    {
        #region Properties
        /// <summary>
        /// Gets the identifier that overlay templates name the kind by.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the name shown for the kind.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the category the kind is listed under.
        /// </summary>
        string Category { get; }

        /// <summary>
        /// Gets the description shown for the kind.
        /// </summary>
        string Description { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates an overlay of this kind.
        /// </summary>
        Overlay CreateOverlay(OverlayCreationArgs creationArgs);
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.IOverlayDescription {Interface}
} // LORVIVIO.MapViewer.Overlays {Namespace}
