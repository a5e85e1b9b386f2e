using System;
using System.Collections.Generic;
using NHibernate;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Services.Persistence.Logging
{
    /// <summary>
    /// NHibernate ILoggerFactory interface implementation that
    /// constructs UniversalLogLogger objects for logging purposes.
    /// </summary>
    public class UniversalLogLoggerFactory : ILoggerFactory
    {
        #region Fields

        /// <summary>
        /// Shared by every logger returned from LoggerFor, so all mapper output ends up in this one
        /// log and its file.
        /// </summary>
        private readonly ILog _universalLog;

        /// <summary>
        /// Dictionary containing created UniversalLogLogger objects.
        /// We precache these upon a LoggerFor() invocation.
        /// </summary>
        private readonly IDictionary<String, UniversalLogLogger> _loggers =
            new Dictionary<String, UniversalLogLogger>();

        /// <summary>
        /// Object used for synchronising access to the cache dictionary.
        /// </summary>
        private readonly Object _syncObject = new Object();

        #endregion // Fields

        #region Constructor(s)

        public UniversalLogLoggerFactory()
        {
            this._universalLog = new UniversalLog("NHibnernate");
            // Also gives this log its own universal log file through LogFactory.
            LogFactory.CreateUniversalLogFile(this._universalLog);

            // Connect to the application console if its available so
            // we can get text output
            if (LogFactory.ApplicationConsoleLog != null)
            {
                // Console output is optional; when no application console log exists, this step is
                // skipped.
                LogFactory.ApplicationConsoleLog.Connect(this._universalLog);
            }
        }
        #endregion // Constructor(s)

        #region ILoggerFactory Members

        /// <summary>
        /// Create a Nhibernate.IInternalLogger for a specific context key. 
        /// </summary>
        /// <param name="keyName">Context for logging; context string which
        /// will be appended to all log messages.</param>
        /// <returns>UniversalLogLogger instance.</returns>
        public IInternalLogger LoggerFor(String keyName)
        {
            UniversalLogLogger universalLogger;
            // LoggerFor may be called from several threads. The lookup and the add must happen as
            // one step so each key maps to exactly one logger.
            lock (this._syncObject)
            {
                // A repeated key returns the cached instance. The cache gains one entry per
                // distinct key and never shrinks.
                if (!this._loggers.TryGetValue(keyName, out universalLogger))
                {
                    universalLogger = new UniversalLogLogger(this._universalLog, keyName);
                    this._loggers.Add(keyName, universalLogger);
                }
            }
            return (universalLogger);
        }

        /// <summary>
        /// Create a Nhibernate.IInternalLogger for a specific Type.
        /// </summary>
        /// <param name="type">Type name for logging context.</param>
        /// <returns>UniversalLogLogger instance.</returns>
        public IInternalLogger LoggerFor(Type type)
        {
            // Keyed by full type name, so a Type and its full name string share one logger. A null
            // type throws here.
            return (LoggerFor(type.FullName));
        }

        #endregion // ILoggerFactory Members
    }

} // LORVIVIO.Services.Persistence.Logging
