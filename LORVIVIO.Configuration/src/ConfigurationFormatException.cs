using System;

namespace LORVIVIO.Configuration
{

    /// <summary>
    /// Exception thrown when configuration data is present but not in the expected format.
    /// </summary>
    public class ConfigurationFormatException : ConfigurationException
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; with message.
        /// </summary>
        public ConfigurationFormatException(String message)
            : base(message)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Configuration namespace
