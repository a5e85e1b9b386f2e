using System;
namespace LORVIVIO.Configuration
{

    /// <summary>
    /// Content pack link. These are used to identify the different content pack links we have in the export source xml file.
    /// </summary>
    [Flags]
    public enum ContentPackLinks : uint
    {
        /// <summary>
        /// No content pack link.
        /// </summary>
        None = 0,

        /// <summary>
        /// Overlays content pack link.
        /// </summary>
        OverlaysContentPack = 1 << 0,

        /// <summary>
        /// Ships with content pack link.
        /// </summary>
        ShipsWithContentPack = 1 << 1,

        /// <summary>
        /// All content pack links.
        /// </summary>
        All = 0xFFFFFFFF
    }

} // LORVIVIO.Configuration namespace
