using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the mode the application can open in.
    /// </summary>
    public enum ApplicationMode
    {
        /// <summary>
        /// Only one instance of the application can be run at once.
        /// </summary>
        Single,

        /// <summary>
        /// Only one instance of the application can be run per project.
        /// </summary>
        SingleInstancePerProject,

        /// <summary>
        /// Multiple instances of the application can be run at once.
        /// </summary>
        Multiple
    } // LORVIVIO.Editor.Controls.ApplicationMode {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
