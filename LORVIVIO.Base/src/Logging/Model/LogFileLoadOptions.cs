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
            // Xml loading compares this against the count of messages read after each one is
            // added. A value of 0 therefore still loads one matching message there.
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

        /// <summary>
        /// Format to read; null reads a file by its extension and a stream as XML.
        /// </summary>
        public LogFileFormat? Format
        {
            get { return _format; }
            set { _format = value; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Copy of these options, with its own level list.
        /// </summary>
        public LogFileLoadOptions DeepClone()
        {
            LogFileLoadOptions clone = (LogFileLoadOptions)this.MemberwiseClone();
            if (_restrictToLevels != null)
                clone._restrictToLevels = (LogLevel[])_restrictToLevels.Clone();
            return clone;
        }
        #endregion // Methods

        #region Member Data
        private LogFileFormat? _format;
        private LogLevel[] _restrictToLevels;
        /// <summary>
        /// Defaults to UInt32.MaxValue, which in practice means no limit.
        /// </summary>
        private uint _maxMessageCount = UInt32.MaxValue;
        #endregion // Member Data
    }

} // LORVIVIO.Base.Logging.Model namespace
