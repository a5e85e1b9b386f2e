using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Base class for Perforce Service Options.
    /// </summary>
    public class PerforceServiceOptionsBase
    {
        #region Constants

        /// <summary>
        /// The default command timeout; this is 2 minutes.
        /// </summary>
        public static readonly TimeSpan DefaultCommandTimeout = TimeSpan.FromSeconds(120.0);

        /// <summary>
        /// The default time we will wait between connection attempts
        /// </summary>
        public static readonly TimeSpan DefaultConnectionAttemptWait = TimeSpan.FromSeconds(30.0);

        /// <summary>
        /// The default time we will wait between command attempts
        /// </summary>
        public static readonly TimeSpan DefaultCommandAttemptWait = TimeSpan.FromSeconds(30.0);

        /// <summary>
        /// The default number of times we will attempt to connect before giving up
        /// </summary>
        public const uint DefaultNumberOfConnectionAttempts = 10;

        /// <summary>
        /// The default number of times we will attempt to execute a command if it throws an exception
        /// </summary>
        public const uint DefaultNumberOfCommandAttempts = 2;

        #endregion

        #region Private Fields
        /// <summary>
        /// Log, name and directory are fixed at construction; only retry counts and waits can be
        /// changed later through their setters.
        /// </summary>
        private readonly ILog _log;
        private readonly string _applicationName;
        /// <summary>
        /// Stays null when a protected constructor without a directory is used, so WorkingDirectory
        /// may be null in that case.
        /// </summary>
        private readonly string _workingDirectory;
        private readonly IEnumerable<IPerforceServiceCallbackFunc> _additionalCallbacks;
        /// <summary>
        /// Not the default constant; the caller's value is stored unchanged, including zero or
        /// negative spans.
        /// </summary>
        private TimeSpan _commandTimeout;
        private uint _numConnectionAttempts;
        private TimeSpan _connectionAttemptWait;
        private uint _numCommandAttempts;
        private TimeSpan _commandAttemptWait;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying working directory and timeout.
        /// Uses no additional callbacks.
        /// </summary>
        /// <param name="applicationName">Service application name (for logging).</param>
        /// <param name="workingDirectory">Workspace working directory.</param>
        /// <param name="commandTimeout">Individual command timeout.</param>
        public PerforceServiceOptionsBase(ILog log, String applicationName, String workingDirectory,
            TimeSpan commandTimeout)
            : this(log, applicationName, workingDirectory, commandTimeout, Enumerable.Empty<IPerforceServiceCallbackFunc>())
        {
        }

        /// <summary>
        /// Constructor; specifying working directory, timeout and additional callbacks.
        /// </summary>
        /// <param name="applicationName">Service application name (for logging).</param>
        /// <param name="workingDirectory">Workspace working directory.</param>
        /// <param name="commandTimeout">Individual command timeout.</param>
        /// <param name="additionalCallbacks">Additional callbacks (enumerable).</param>
        public PerforceServiceOptionsBase(ILog log, String applicationName, String workingDirectory,
            TimeSpan commandTimeout, IEnumerable<IPerforceServiceCallbackFunc> additionalCallbacks)
        {
            if (null == log)
                throw new ArgumentNullException("log");
            if (null == applicationName)
                throw new ArgumentNullException("applicationName");
            // An empty name raises ArgumentNullException, not ArgumentException, the same as null.
            if (0 == applicationName.Length)
                throw new ArgumentNullException("applicationName");
            if (null == workingDirectory)
                throw new ArgumentNullException("workingDirectory");
            if (0 == workingDirectory.Length)
                throw new ArgumentNullException("workingDirectory");

            _log = log;
            _applicationName = applicationName;
            _workingDirectory = workingDirectory;
            _commandTimeout = commandTimeout;
            _numConnectionAttempts = DefaultNumberOfConnectionAttempts;
            _connectionAttemptWait = DefaultConnectionAttemptWait;
            _numCommandAttempts = DefaultNumberOfCommandAttempts;
            _commandAttemptWait = DefaultCommandAttemptWait;
            // A null callback list is replaced by an empty sequence so AdditionalCallbacks can
            // always be enumerated.
            _additionalCallbacks = (null != additionalCallbacks ? additionalCallbacks :
                Enumerable.Empty<IPerforceServiceCallbackFunc>());
        }

        /// <summary>
        /// Constructor; specifying timeout.
        /// Uses no additional callbacks.
        /// </summary>
        /// <param name="applicationName">Service application name (for logging).</param>
        /// <param name="commandTimeout">Individual command timeout.</param>
        protected PerforceServiceOptionsBase(ILog log, String applicationName, TimeSpan commandTimeout)
            : this(log, applicationName, commandTimeout, Enumerable.Empty<IPerforceServiceCallbackFunc>())
        {
        }

        /// <summary>
        /// Constructor; specifying timeout and additional callbacks.
        /// </summary>
        /// <param name="applicationName">Service application name (for logging).</param>
        /// <param name="commandTimeout">Individual command timeout.</param>
        /// <param name="additionalCallbacks">Additional callbacks (enumerable).</param>
        protected PerforceServiceOptionsBase(ILog log, String applicationName, TimeSpan commandTimeout,
            IEnumerable<IPerforceServiceCallbackFunc> additionalCallbacks)
        {
            if (null == log)
                throw new ArgumentNullException("log");
            // Unlike the public constructors, no working directory is required here.
            if (null == applicationName || 0 == applicationName.Length)
                throw new ArgumentNullException("applicationName");

            _log = log;
            _applicationName = applicationName;
            _commandTimeout = commandTimeout;
            _numConnectionAttempts = DefaultNumberOfConnectionAttempts;
            _connectionAttemptWait = DefaultConnectionAttemptWait;
            _numCommandAttempts = DefaultNumberOfCommandAttempts;
            _commandAttemptWait = DefaultCommandAttemptWait;
            _additionalCallbacks = (null != additionalCallbacks ? additionalCallbacks :
                Enumerable.Empty<IPerforceServiceCallbackFunc>()); 
        }
        #endregion // Constructor(s)
        
        #region Public Properties
        /// <summary>
        /// Get error-reporting log instance.
        /// </summary>
        public ILog Log
        {
            get { return (_log); }
        }

        /// <summary>
        /// Additional callbacks to be registered.
        /// </summary>
        public IEnumerable<IPerforceServiceCallbackFunc> AdditionalCallbacks
        {
            get { return (_additionalCallbacks); }
        }

        /// <summary>
        /// Service application name (for logging).
        /// </summary>
        public String ApplicationName
        {
            get { return (_applicationName); }
        }

        /// <summary>
        /// Workspace working directory.
        /// </summary>
        public String WorkingDirectory
        {
            get { return (_workingDirectory); }
        }

        /// <summary>
        /// Upper-level command timeout (overridden by any timeout supplied as an argument).
        /// </summary>
        public TimeSpan CommandTimeout
        {
            get { return (_commandTimeout); }
        }

        /// <summary>
        /// The number of times we will attempt to connect to the perforce server before giving up.
        /// </summary>
        public uint NumberOfConnectionAttempts
        {
            get { return _numConnectionAttempts; }
            // No range check; a value of 0 is stored as given, and how the service treats it is
            // left to the code that reads it.
            set { _numConnectionAttempts = value; }
        }

        /// <summary>
        /// The time we will wait between connection attempts.
        /// </summary>
        public TimeSpan ConnectionAttemptWait
        {
            get { return _connectionAttemptWait; }
            set { _connectionAttemptWait = value; }
        }

        /// <summary>
        /// The number of times we will attempt to performa a command if the first attempt throws an exception.
        /// </summary>
        public uint NumberOfCommandAttempts
        {
            get { return _numCommandAttempts; }
            // Also unchecked; per the summary above, the count applies when an attempt throws, 2
            // by default.
            set { _numCommandAttempts = value; }
        }

        /// <summary>
        /// The time we will wait between attempts at performing a command.
        /// </summary>
        public TimeSpan CommandAttemptWait
        {
            get { return _commandAttemptWait; }
            set { _commandAttemptWait = value; }
        }
        #endregion // Public Properties
    }

} // LORVIVIO.Interop.Perforce namespace
