using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Binds every code to the fixed "P4INT" prefix, so a caller supplies only the number, level
    /// and format; codes from this layer stay distinguishable from other prefixes in shared logs.
    /// </summary>
    internal class PerforceMessageCode : LoggableMessageCode
    {
        #region Constants
        /// <summary>
        /// Identifies the prefix for these errors.
        /// </summary>
        private const string Prefix = "P4INT";
        #endregion // Constants

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="PerforceMessageCode"/> class.
        /// </summary>
        public PerforceMessageCode(ushort number, LogLevel level, string messageFormat)
            : base(Prefix, number, level, messageFormat)
        {
        }
        #endregion // Constructors
    } // PerforceMessageCode
} // LORVIVIO.Interop.Perforce
