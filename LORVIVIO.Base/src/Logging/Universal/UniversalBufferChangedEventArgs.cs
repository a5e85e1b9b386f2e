using System;

namespace LORVIVIO.Base.Logging.Universal
{

    /// <summary>
    /// Event arguments describing a change to the in-memory universal log buffer.
    /// </summary>
    public class UniversalBufferChangedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Flag indicating whether a message is being added (True) or removed (False).
        /// </summary>
        public bool Added { get; private set; }

        public System.Collections.Generic.IEnumerable<InMemoryUniversalLogTarget.BufferedMessage> Data { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public UniversalBufferChangedEventArgs(bool added, InMemoryUniversalLogTarget.BufferedMessage data)
        {
            // A single message is wrapped as a one-item sequence, so handlers always read Data the
            // same way.
            this.Data = System.Linq.Enumerable.Repeat<InMemoryUniversalLogTarget.BufferedMessage>(data, 1);
            this.Added = added;
        }

        public UniversalBufferChangedEventArgs(bool added, System.Collections.Generic.IEnumerable<InMemoryUniversalLogTarget.BufferedMessage> data)
        {
            // The sequence is stored as passed. Later changes to the source collection show
            // through Data.
            this.Data = data;
            this.Added = added;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Logging.Universal
