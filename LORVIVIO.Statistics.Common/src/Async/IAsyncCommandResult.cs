using System;

namespace LORVIVIO.Statistics.Common.Async
{
    /// <summary>
    /// State of a command run in the background: its progress, message, result or exception.
    /// </summary>
    public interface IAsyncCommandResult
    {
        #region Properties
        /// <summary>
        /// Identifier of the background task.
        /// </summary>
        Guid TaskIdentifier { get; }

        /// <summary>
        /// Progress, from 0 to 1 (1 once the command has ended, whether or not it succeeded).
        /// </summary>
        double Progress { get; set; }

        /// <summary>
        /// Current progress message.
        /// </summary>
        String Message { get; set; }

        /// <summary>
        /// Result of the command, once it has succeeded.
        /// </summary>
        Object Result { get; set; }

        /// <summary>
        /// Text of the exception the command ended with, if it failed.
        /// </summary>
        String Exception { get; set; }
        #endregion // Properties
    } // IAsyncCommandResult
} // LORVIVIO.Statistics.Common.Async namespace
