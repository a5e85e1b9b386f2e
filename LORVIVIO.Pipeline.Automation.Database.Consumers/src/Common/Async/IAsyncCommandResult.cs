using System;

namespace LORVIVIO.Pipeline.Automation.Database.Common.Async
{
    /// <summary>
    /// State of a command run in the background: its progress, message, result or exception.
    /// </summary>
    public interface IAsyncCommandResult
    {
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
    } // IAsyncCommandResult
} // LORVIVIO.Pipeline.Automation.Database.Common.Async
