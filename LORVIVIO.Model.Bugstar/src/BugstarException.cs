/*
 * Defines the exceptions raised for bugstar failures: an abstract base that only hands the message
 * and inner exception on to Exception, and subclasses for an unavailable service, an invalid
 * login, a failed command run and a missing reply argument. Every constructor is internal, so
 * callers anywhere can catch these, but only this assembly can create them. Three subclasses
 * override Message to put a fixed header line before the text given at construction.
 */
using System;
using System.Linq;

namespace LORVIVIO.Model.Bugstar
{
    /// <summary>
    /// General bugstar exception class.
    /// </summary>
    public abstract class BugstarException : Exception
    {
        /// <summary>
        /// Passes an empty string rather than no message, so Message is empty instead of the
        /// runtime's default text.
        /// </summary>
        internal BugstarException()
            : base("")
        {
        }

        internal BugstarException(String message)
            : base(message)
        {
        }

        internal BugstarException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Bugstar is unavailable exception class.
    /// </summary>
    public class BugstarUnavailableException : BugstarException
    {
        /// <summary>
        /// Uses the parameterless base constructor, so the message is always empty.
        /// </summary>
        internal BugstarUnavailableException()
        {
        }
    }

    /// <summary>
    /// Bugstar login exception class.
    /// </summary>
    public class InvalidLoginException : BugstarException
    {
        internal InvalidLoginException(String message)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                // Example: the message "bad password" gives "Invalid Login!", a newline, then "bad
                // password".
                return string.Format("Invalid Login!\n{0}", base.Message);
            }
        }
    }

    /// <summary>
    /// Bugstar query run exception class.
    /// </summary>
    public class RunException : BugstarException
    {
        /// <summary>
        /// The message is the query URI's string form. A null query throws NullReferenceException
        /// while this exception is being constructed.
        /// </summary>
        internal RunException(Uri query)
            : base(query.ToString())
        {
        }

        internal RunException(Uri query, Exception innerException)
            : base(query.ToString(), innerException)
        {
        }

        internal RunException(String message)
            : base(message)
        {
        }

        internal RunException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public override string Message
        {
            get
            {
                return String.Format("Error running bugstar command!\n{0}", base.Message);
            }
        }
    }

    /// <summary>
    /// Bugstar query argument missing exception class.
    /// </summary>
    public class ArgumentMissingException : BugstarException
    {
        internal ArgumentMissingException(String message)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                return string.Format("Argument missing from bugstar reply!\n{0}", base.Message);
            }
        }
    }
}
