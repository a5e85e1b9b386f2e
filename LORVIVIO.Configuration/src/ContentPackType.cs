namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Type of a content-pack (DLC) project, as read from the ContentPackType element.
    /// </summary>
    public enum ContentPackType
    {
        /// <summary>
        /// Missing or unrecognised type.
        /// </summary>
        Undefined,

        /// <summary>
        /// Title update data pack.
        /// </summary>
        DataPackTitleUpdate,

        /// <summary>
        /// Data pack built on a previous content pack.
        /// </summary>
        DataPackFromAnotherContentPack,

        /// <summary>
        /// Optional data pack on top of a base content pack.
        /// </summary>
        OptionalDataPack,
    } // ContentPackType
} // LORVIVIO.Configuration
