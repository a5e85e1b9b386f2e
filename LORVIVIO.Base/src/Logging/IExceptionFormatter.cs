using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Represents a class responsible for generating text explaining an exception.
    /// </summary>
    public interface IExceptionFormatter
    {
        /// <summary>
        /// Gets the exception this formatter is formatting.
        /// </summary>
        Exception ThrownException { get; }

        /// <summary>
        /// Gets the message of the exception being formatted.
        /// </summary>
        String Message { get; }

        /// <summary>
        /// Gets the name of the application/object which caused the exception.
        /// </summary>
        String Source { get; }

        /// <summary>
        /// Gets the stack trace for the exception being formatted.
        /// </summary>
        StackTrace Trace { get; }

        /// <summary>
        /// Provides the formatted text.
        /// </summary>
        /// <returns>The exception as a string.</returns>
        IEnumerable<String> Format();

        /// <summary>
        /// Simple heading for an exception.
        /// </summary>
        /// <returns>The exception as a string (only gives the type and message).</returns>
        String FormatHeading();

        /// <summary>
        /// Prints a summary of the stack trace based on how many frames are listed for it.
        /// </summary>
        /// <returns>The summary lines.</returns>
        IEnumerable<String> FormatSummary();
    } // IExceptionFormatter
} // LORVIVIO.Base.Logging
