using System;
using System.Diagnostics.CodeAnalysis;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Serialisation load options for the LogFile class.
    /// </summary>
    public sealed class LogFileLoadOptions
    {
        #region Properties
        /// <summary>
        /// Maximum number of messages to load.
        /// </summary>
        public uint MaxMessageCount
        {
            // Loading compares this against the count of messages read after each one is added. A
            // value of 0 therefore still loads one matching message.
            get { return _maxMessageCount; }
            set { _maxMessageCount = value; }
        }

        /// <summary>
        /// Log levels to restrict loading to.
        /// </summary>
        public LogLevel[] RestrictToLevels
        {
            // Null means no restriction, so all levels are loaded.
            get { return _restrictToLevels; }
            set { _restrictToLevels = value; }
        }
        #endregion // Properties

        #region Member Data
        private LogLevel[] _restrictToLevels;
        /// <summary>
        /// Defaults to UInt32.MaxValue, which in practice means no limit.
        /// </summary>
        private uint _maxMessageCount = UInt32.MaxValue;
        #endregion // Member Data
    }

} // LORVIVIO.Base.Logging.Model namespace
