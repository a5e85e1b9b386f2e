using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides data for the error events raised while a search runs.
    /// </summary>
    internal class SearchErrorEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the error came from parsing the search text
        /// (true) or is a general error (false).
        /// </summary>
        public bool ParsingError { get; set; }
        #endregion
    } // LORVIVIO.Editor.SearchErrorEventArgs {Class}
} // LORVIVIO.Editor {Namespace}
