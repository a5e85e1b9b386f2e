using System.Diagnostics.CodeAnalysis;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Serialisation save options for the LogFile class.
    /// </summary>
    public sealed class LogFileSaveOptions
    {
        #region Properties
        /// <summary>
        /// Log levels to restrict saving to.
        /// </summary>
        public LogLevel[] RestrictToLevels
        {
            // Null means no restriction.
            get { return _restrictToLevels; }
            set { _restrictToLevels = value; }
        }
        #endregion // Properties

        #region Member Data
        private LogLevel[] _restrictToLevels;
        #endregion // Member Data
    }

} // LORVIVIO.Base.Logging.Model namespace
