using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides data for the event that is raised when a search has finished.
    /// </summary>
    internal class SearchFinishedEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="FoundEntries"/> property.
        /// </summary>
        private bool _foundEntries;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SearchFinishedEventArgs"/> class.
        /// </summary>
        public SearchFinishedEventArgs()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the search found any entries.
        /// </summary>
        public bool FoundEntries
        {
            // True when the search reported results. SearchData.ThrowIfCancellationRequested
            // always reports false, so false also covers a cancelled search.
            get { return _foundEntries; }
            set { _foundEntries = value; }
        }
        #endregion
    }
}
