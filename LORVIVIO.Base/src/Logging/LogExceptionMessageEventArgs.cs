using System;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Represents an exception log message with context; subclassed from 
    /// <see cref="LogMessageEventArgs"/>.
    /// </summary>
    /// <seealso cref="LogMessageEventArgs"/>
    public class LogExceptionMessageEventArgs : LogMessageEventArgs
    {
        #region Properties
        /// <summary>
        /// Holds whatever exception the caller passed; the constructors do not check it, so this
        /// may be null.
        /// </summary>
        public Exception Exception
        {
            get;
            // The setter is private, so only the constructors here assign the exception and it
            // stays fixed afterwards.
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; takes an exception and optional output message.
        /// </summary>
        /// <param name="ex">Exception instance.</param>
        /// <param name="msg">Optional output log message.</param>
        public LogExceptionMessageEventArgs(Exception ex, String msg)
            : base(msg)
        {
            // Stored after the base constructor has handled the message.
            Exception = ex;
        }

        /// <summary>
        /// Constructor; takes an exception, context and optional output message.
        /// </summary>
        /// <param name="ex">Exception instance.</param>
        /// <param name="ctx">Output message context.</param>
        /// <param name="msg">Optional output log message.</param>
        public LogExceptionMessageEventArgs(Exception ex, String ctx, String msg)
            : base(ctx, msg)
        {
            // Same assignment as the two-argument constructor, so both overloads yield the same
            // exception state.
            Exception = ex;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Logging namespace
