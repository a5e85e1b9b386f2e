using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the built in unit types for splitter panel definitions
    /// </summary>
    public enum SplitterUnitType
    {
        /// <summary>
        /// Represents a unit value that has been set to use the remaining space.
        /// </summary>
        Fill = 0,

        /// <summary>
        /// Represents a unit value that has been set to stretch large enough to fit all remaining
        /// children.
        /// </summary>
        Stretch = 1,
    } // LORVIVIO.Editor.Controls.SplitterUnitType {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
