using System;

namespace LORVIVIO.Base.IO
{

    /// <summary>
    /// INI file save option flags
    /// </summary>
    [Flags]
    public enum IniFileSaveOption
    {
        /// <summary>
        /// Zero value, so options can be tested with bitwise AND against the other flags.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// If this flag is specified when saving a INI file then key-values will have
        /// a space between them and the equals character.
        /// </summary>
        SpacesBetweenKeysAndValues = 0x01
    } // IniFileSaveOption
} // LORVIVIO.Base.IO
