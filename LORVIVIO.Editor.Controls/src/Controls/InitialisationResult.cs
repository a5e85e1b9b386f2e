using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the result of the initial checking the managed application class performs
    /// on startup.
    /// </summary>
    public enum InitialisationResult
    {
        /// <summary>
        /// The initialisation was completely successful.
        /// </summary>
        Success,

        /// <summary>
        /// The application was set up to only allow one running instance to exist of itself
        /// at any one time but another instance was detected and the command line arguments
        /// used were invalid.
        /// </summary>
        SetArgumentsFailed,

        /// <summary>
        /// The application was set up to only allow one running instance to exist of itself
        /// at any one time but another instance was detected and command line arguments
        /// were valid.
        /// </summary>
        SingleInstanceRunning,
    } // LORVIVIO.Editor.Controls.InitialisationResult {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
