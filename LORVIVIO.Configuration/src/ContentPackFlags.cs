using System;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Flags of a content-pack (DLC) project, as read from the ContentPackFlags element.
    /// </summary>
    [Flags]
    public enum ContentPackFlags
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// The title update is enabled.
        /// </summary>
        TitleUpdateEnabled = 1,
    } // ContentPackFlags
} // LORVIVIO.Configuration
