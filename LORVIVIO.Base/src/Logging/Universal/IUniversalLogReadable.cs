using System;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Universal Log reading interface.
    /// </summary>
    [Obsolete]
    public interface IUniversalLogReadable
    {
        #region Methods

        /// <summary>
        /// Return the total number of messages.
        /// </summary>
        /// <remarks>
        /// This is implementation-specific; in some implementations this does
        /// not return the global (ie UniversalLog) total number of messages 
        /// but rather the total number of messages remaining in the buffer.
        /// </remarks>
        int GetNumMessages();
        
        /// <summary>
        /// Return the total number of contexts.
        /// </summary>
        /// <returns>Number of contexts.</returns>
        int GetNumContexts();

        /// <summary>
        /// Return all messages logged.
        /// </summary>
        /// <param name="start">Start index (optional).</param>
        /// <param name="end">End index (optional).</param>
        /// <returns>Array of <see cref="LORVIVIO.Base.Logging.Universal.UniversalLogMessage"/>.</returns>
        UniversalLogMessage[] GetMessages(int start = 0, int end = (-1));

        /// <summary>
        /// Return the Universal Log resource locator that has been opened.
        /// </summary>
        /// <returns>Universal Log resource locator.</returns>
        Uri GetResource();

        #endregion // Methods
    }
}
