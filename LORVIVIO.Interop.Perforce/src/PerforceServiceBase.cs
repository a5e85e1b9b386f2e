using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Perforce.P4;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Base of the Perforce services: builds raw connections from the options (or a P4Config) and
    /// runs the file commands through a connection context. Derived classes supply the connection
    /// they share and the password login.
    /// </summary>
    public abstract class PerforceServiceBase : IPerforceService2
    {
        #region Member Data
        protected readonly PerforceServiceOptionsBase _options;
        protected readonly P4Config _p4Config;
        protected String _workingDirectory;
        protected TimeSpan _commandTimeout;
        #endregion // Member Data

        #region Constructor(s)
        protected PerforceServiceBase(PerforceServiceOptionsBase options)
        {
            if (null == options)
                throw new ArgumentNullException("options");

            _options = options;
            _workingDirectory = options.WorkingDirectory;
            _commandTimeout = options.CommandTimeout;
        }

        protected PerforceServiceBase(PerforceServiceOptionsBase options, P4Config p4Config)
            : this(options)
        {
            _p4Config = p4Config;
            if (null != p4Config && String.IsNullOrEmpty(_workingDirectory))
                _workingDirectory = p4Config.Directory;
        }
        #endregion // Constructor(s)

        #region Properties
        public ILog Log
        {
            get { return (_options.Log); }
        }

        /// <summary>
        /// Command timeout; a timeout context changes it for its scope.
        /// </summary>
        public TimeSpan CommandTimeout
        {
            get { return (_commandTimeout); }
            set { _commandTimeout = value; }
        }

        public String WorkingDirectory
        {
            get { return (_workingDirectory); }
        }

        public abstract String PerforceConnectionPort { get; }
        #endregion // Properties

        #region IDisposable Interface
        public abstract void Dispose();
        #endregion // IDisposable Interface

        #region Connections and Sessions
        public abstract IPerforceConnectionContext CreateConnection();

        /// <summary>
        /// A new session with its own connection, on the same options.
        /// </summary>
        public virtual IPerforceService2 CreateSession()
        {
            return (new PerforceServiceSession(this, _options, _p4Config));
        }

        /// <summary>
        /// A new session with its own connection, for another workspace working directory.
        /// </summary>
        public virtual IPerforceService2 CreateSession(String workingDir)
        {
            PerforceServiceOptionsBase options = new PerforceServiceOptionsBase(_options.Log, _options.ApplicationName,
                workingDir, _commandTimeout, _options.AdditionalCallbacks);
            return (new PerforceServiceSession(this, options, new P4Config(workingDir)));
        }

        public IPerforceTimeoutContext CreateTimeoutContext(TimeSpan timeout)
        {
            return (new PerforceTimeoutContext(this, timeout));
        }

        /// <summary>
        /// Builds and connects a P4 object; connection failures are retried as the options say.
        /// </summary>
        public P4 CreateRawConnection()
        {
            P4Config config = _p4Config ?? new P4Config(_workingDirectory);
            for (uint attempt = 1; ; ++attempt)
            {
                P4 p4 = new P4(PasswordLogin, _options.ApplicationName, config, _commandTimeout);
                p4.Connection.CommandEcho += data =>
                {
                    foreach (IPerforceServiceCallbackFunc func in _options.AdditionalCallbacks)
                        func.CommandEchoCallback(data);
                };
                try
                {
                    if (p4.Connect())
                        return (p4);
                    throw new PerforceException("Not logged in to Perforce.");
                }
                catch (PerforceException ex)
                {
                    p4.Dispose();
                    if (attempt >= _options.NumberOfConnectionAttempts)
                        throw;
                    Log.Warning("Perforce connection attempt {0} failed: {1}", attempt, ex.Message);
                    Thread.Sleep(_options.ConnectionAttemptWait);
                }
            }
        }

        /// <summary>
        /// Password login; implemented by the derived class.
        /// </summary>
        protected internal abstract bool PasswordLogin(P4 p4);
        #endregion // Connections and Sessions

        #region Commands
        public PerforceResult Sync(SyncFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (RunFileCommand(P4CommandOp.Sync, options, fileSpecs));
        }

        public PerforceResult Sync(IPerforceServiceSyncOptions options, params FileSpec[] fileSpecs)
        {
            return (Sync(options.SyncOptions, fileSpecs));
        }

        public PerforceResult Where(params String[] filenames)
        {
            return (Where(ToFileSpecs(filenames)));
        }

        public PerforceResult Where(params FileSpec[] fileSpecs)
        {
            return (RunFileCommand(P4CommandOp.Where, null, fileSpecs));
        }

        public PerforceResult<IList<MapAwareFileSpec>> WhereWithMappings(params String[] filenames)
        {
            PerforceResult result = Where(filenames);
            IList<MapAwareFileSpec> files = result.Files.OfType<MapAwareFileSpec>().ToList();
            return (new PerforceResult<IList<MapAwareFileSpec>>(files));
        }

        /// <summary>
        /// Runs a file command through a connection context; the files of its tagged output are the
        /// result's files. A command that fails gives a result holding its errors.
        /// </summary>
        private PerforceResult RunFileCommand(P4CommandOp op, Options options, FileSpec[] fileSpecs)
        {
            String[] args = FileSpec.ToEscapedStrings(fileSpecs ?? new FileSpec[0]);
            try
            {
                using (IPerforceConnectionContext context = CreateConnection())
                {
                    P4Command command = new P4Command(context.P4.Connection, op.ToString().ToLower(), true, args);
                    P4CommandResult result = command.Run(options);
                    return (new PerforceResult(result, (result.TaggedOutput ?? new TaggedObjectList()).Select(o => new MapAwareFileSpec(o))));
                }
            }
            catch (P4Exception ex)
            {
                return (new PerforceResult(new PerforceException(String.Format("Perforce '{0}' failed.", op), ex), op, args));
            }
        }

        private static FileSpec[] ToFileSpecs(String[] filenames)
        {
            return ((filenames ?? new String[0]).Select(f => f.StartsWith("//") ?
                new FileSpec(new DepotPath(f), null) : new FileSpec(new LocalPath(f), null)).ToArray());
        }
        #endregion // Commands
    }

} // LORVIVIO.Interop.Perforce namespace
