using System;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Base.Configuration
{
    /// <summary>
    /// Custom EventArgs allowing us to track perforce events between
    /// Configuration objects and their handlers.
    /// </summary>
    public class PerforceFileEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Perforce FileState
        /// </summary>
        public FileState FileState
        {
            // Set only through the constructor, so handlers see the state captured when the event
            // was raised.
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Internal, so only this assembly raises these events.
        /// </summary>
        internal PerforceFileEventArgs(FileState state)
        {
            this.FileState = state;
        }
        #endregion // Constructor(s)
    }
    
} // LORVIVIO.Base.Configuration namespace
