// Stand-in for the exceptions of the P4.Net client library (P4API.Exceptions), working against a local folder
// that stands in for the Perforce server.
using System;

namespace P4API.Exceptions
{
    /// <summary>
    /// Base of every exception the client library raises.
    /// </summary>
    public class P4APIExceptions : Exception
    {
        public P4APIExceptions(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when a command reports errors (or warnings, by exception level).
    /// </summary>
    public class P4Exception : P4APIExceptions
    {
        public P4Exception(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised by Run when the command output holds errors or, at the strictest level, warnings.
    /// </summary>
    public class RunException : P4Exception
    {
        /// <summary>
        /// Errors and warnings the command reported.
        /// </summary>
        public String[] Errors { get; private set; }

        public RunException(String[] errors)
            : base(String.Join(Environment.NewLine, errors))
        {
            this.Errors = errors;
        }
    }

    /// <summary>
    /// Raised when the connection cannot reach the server folder or is used before Connect.
    /// </summary>
    public class ServerNotConnected : P4APIExceptions
    {
        public ServerNotConnected(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised by Login when the password is refused.
    /// </summary>
    public class InvalidLogin : P4APIExceptions
    {
        public InvalidLogin(String message)
            : base(message)
        {
        }
    }
}
