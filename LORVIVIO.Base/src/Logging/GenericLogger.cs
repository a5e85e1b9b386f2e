using System;
using System.Diagnostics;

namespace LORVIVIO.Base.Logging
{

    /// <summary>
    /// Simple non-static logging object for message logging.
    /// </summary>
    /// <remarks>
    /// Unlike the static Log class this is an instantiable object.
    /// </remarks>
    /// <seealso cref="ILog"/>
    public class GenericLogger : Log
    {
        #region Events
        public event EventHandler<LogMessageEventArgs> LogMessage;
        public event EventHandler<LogMessageEventArgs> LogError;
        public event EventHandler<LogMessageEventArgs> LogWarning;
        public event EventHandler<LogMessageEventArgs> LogDebug;
        #endregion // Events

        #region Member Variables
        /// <summary>
        /// Flag tracking whether the log object is enabled.
        /// </summary>
        private bool m_bEnabled;
        #endregion // Member Variables

        #region Properties
        /// <summary>
        /// Flag tracking whether the log object is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor for the GenericLogger object.
        /// </summary>
        public GenericLogger()
        {
            Enabled = true;
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Log a message, if logging is enabled.
        /// </summary>
        /// <param name="sMessage">Message string.</param>
        public void Log__Message(String sMessage)
        {
            if (!Enabled)
                return;

            // sender is always passed as null, so targets cannot tell which logger raised the
            // message.
            if (null != LogMessage)
                LogMessage(null, new LogMessageEventArgs(sMessage));
        }

        /// <summary>
        /// Log an error, if logging is enabled.
        /// </summary>
        /// <param name="sMessage">Error string.</param>
        public void Log__Error(String sMessage)
        {
            if (!Enabled)
                return;
            if (null != LogError)
                LogError(null, new LogMessageEventArgs(sMessage));
        }

        /// <summary>
        /// Log a warning, if logging is enabled.
        /// </summary>
        /// <param name="sMessage">Warning string.</param>
        public void Log__Warning(String sMessage)
        {
            if (!Enabled)
                return;

            if (null != LogWarning)
                LogWarning(null, new LogMessageEventArgs(sMessage));
        }
        
        /// <summary>
        /// Log a debug message, if logging is enabled.
        /// </summary>
        /// <param name="sMessage">Debug string.</param>
        public void Log__Debug(String sMessage)
        {
            if (!Enabled)
                return;

            if (null != LogDebug)
                LogDebug(null, new LogMessageEventArgs(sMessage));
        }
        #endregion // Methods
    }
}
