using System;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// The service refused the request as malformed (HTTP 400).
    /// </summary>
    public class BadRequestException : BugstarException
    {
        public BadRequestException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The login details were refused, or a query ran before any login.
    /// </summary>
    public class InvalidLoginException : BugstarException
    {
        public InvalidLoginException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Prefixes the stored message with a fixed heading; base.Message still holds only the text
        /// given to the constructor.
        /// </summary>
        public override string Message
        {
            get
            {
                return string.Format("Invalid Login!\n{0}", base.Message);
            }
        }
    }

    /// <summary>
    /// The requested resource does not exist on the service (HTTP 404).
    /// </summary>
    public class NotFoundException : BugstarException
    {
        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The resource does not accept the request method (HTTP 405).
    /// </summary>
    public class MethodNotAllowedException : BugstarException
    {
        public MethodNotAllowedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service failed while processing the request (HTTP 500).
    /// </summary>
    public class InternalServerException : BugstarException
    {
        public InternalServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service address could not be reached or resolved.
    /// </summary>
    public class ServerUnavailableException : BugstarException
    {
        public ServerUnavailableException(string message)
            : base(message)
        {
        }
    }

} // namespace LORVIVIO.Interop.Bugstar
