using System;

namespace LORVIVIO.TechArt.Miscellaneous.Constants
{
    /// <summary>
    /// Where icon images are kept.
    /// </summary>
    public static class IconConstants
    {
        /// <summary>
        /// Folder, relative to the tools' bin folder, of the data type icons.
        /// </summary>
        public const String DataIconFolder = @"Resources\Icons\Data";
    }
}
