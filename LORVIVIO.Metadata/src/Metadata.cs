using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Metadata
{
    /// <summary>
    /// Assembly-wide state of the metadata library: its log and log context.
    /// </summary>
    public static class Metadata
    {
        #region Constants
        /// <summary>
        /// Log context used by the metadata library.
        /// </summary>
        public static readonly String LOG_CTX = "Metadata";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Metadata library log.
        /// </summary>
        public static IUniversalLog Log
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        static Metadata()
        {
            Log = LogFactory.CreateUniversalLog("Metadata");
        }
        #endregion // Constructor(s)
    } // Metadata

    /// <summary>
    /// Shared constants of the metadata view models.
    /// </summary>
    internal static class Consts
    {
        /// <summary>
        /// Log context for view model messages.
        /// </summary>
        public static readonly String LOG_CONTEXT = "Metadata";
    } // Consts

} // LORVIVIO.Metadata namespace
