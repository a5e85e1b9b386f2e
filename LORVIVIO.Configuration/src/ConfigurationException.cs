using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Configuration
{

    /// <summary>
    /// Exception thrown by the configuration system when configuration data is missing or
    /// invalid.
    /// </summary>
    public class ConfigurationException : Exception
    {
        #region Properties
        /// <summary>
        /// Configuration file the error relates to (may be null).
        /// </summary>
        public String Filename { get; set; }

        /// <summary>
        /// Message code logged for the error (may be null).
        /// </summary>
        public LoggableMessageCode ConfigurationMessageCode { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConfigurationException()
        {
        }

        /// <summary>
        /// Constructor; with message.
        /// </summary>
        public ConfigurationException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor; with message and inner exception.
        /// </summary>
        public ConfigurationException(String message, Exception inner)
            : base(message, inner)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Configuration namespace
