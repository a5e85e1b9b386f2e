using System;
using Perforce.P4;
using LORVIVIO.Interop.Perforce.Extensions;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// A container structure that holds the information for a piece of output from perforce, be it an info, warn or error message type
    /// </summary>
    public struct PerforceMessage
    {
        #region Public Fields

        /// <summary>
        /// Gets the severity level of the message as a <see cref="PerforceErrorSeverity"/> enumeration member.
        /// </summary>
        public PerforceErrorSeverity SeverityLevel;

        /// <summary>
        /// Gets the perforce error class the error message belongs to as a <see cref="PerforceErrorClass"/>.
        /// </summary>
        public PerforceErrorClass MessageClass;

        /// <summary>
        /// Gets the perforce error subsystem the error message belongs to as a <see cref="PerforceErrorSubsystem"/>.
        /// </summary>
        public PerforceErrorSubsystem MessageSubsystem;

        /// <summary>
        /// Gets the specific unique error code for the running of a command.
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// Gets the error message returned from the perforce command that ran
        /// </summary>
        public string Message;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="PerforceMessage"/> struct from a <see cref="P4ClientError"/>.
        /// </summary>
        /// <param name="clientError"><see cref="P4ClientError"/> containing the information output by perforce.</param>
        internal PerforceMessage(P4ClientError clientError)
        {
            // Breaks the error into class and subsystem through extension methods on
            // P4ClientError.
            SeverityLevel = (PerforceErrorSeverity)clientError.SeverityLevel;
            MessageClass = (PerforceErrorClass)clientError.GetGenericError();
            MessageSubsystem = (PerforceErrorSubsystem)clientError.GetErrorSubsystem();
            ErrorCode = clientError.ErrorCode;
            // Interning lets repeated server messages share one string instance.
            Message = String.Intern(clientError.ErrorMessage);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PerforceMessage"/> struct from a <see cref="P4ClientInfoMessage"/>.
        /// </summary>
        /// <param name="clientInfo"><see cref="P4ClientInfoMessage"/> containing the information output by perforce.</param>
        /// <param name="overrideErrorSeverity">Overrides the severity detected in the clientInfo parameter. If a value other then standard severity is passed this value is used for the message severity level.</param>
        internal PerforceMessage(P4ClientInfoMessage clientInfo, PerforceErrorSeverity overrideErrorSeverity = PerforceErrorSeverity.Unknown)
        {
            // Unknown acts as "no override", so the info message keeps its own level. Any other
            // value replaces it. The message level is cast straight to the severity enum, so both
            // must use the same numbering.
            SeverityLevel = overrideErrorSeverity == PerforceErrorSeverity.Unknown ? (PerforceErrorSeverity)clientInfo.MessageLevel : overrideErrorSeverity;
            MessageClass = PerforceErrorClass.None;
            MessageSubsystem = PerforceErrorSubsystem.Unknown;
            ErrorCode = clientInfo.MessageCode;
            Message = String.Intern(clientInfo.Message);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PerforceMessage"/> struct from a <see cref="P4Exception"/>.
        /// </summary>
        /// <param name="ex"><see cref="P4Exception"/> containing the information output by perforce.</param>
        internal PerforceMessage(P4Exception ex)
        {
            this.SeverityLevel = (PerforceErrorSeverity)ex.ErrorLevel;
            this.MessageClass = (PerforceErrorClass)P4ClientErrorExtensions.GetGenericError(ex.ErrorCode);
            MessageSubsystem = (PerforceErrorSubsystem)P4ClientErrorExtensions.GetErrorSubsystem(ex.ErrorCode);
            ErrorCode = ex.ErrorCode;
            // This message is not interned, unlike the other two constructors.
            Message = ex.Message;
        }

        #endregion

        #region Object Method Overrides

        /// <summary>
        /// Returns a string representation of the message.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("[{0}] {1}", SeverityLevel, Message);
        }

        #endregion
    }
} // LORVIVIO.Interop.Perforce namespace
