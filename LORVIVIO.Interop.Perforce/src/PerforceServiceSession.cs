using System;
using LORVIVIO.Interop.Perforce.Extensions;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Perforce connection using a shared connection.
    /// This persists an open connection to save expensive 
    /// reconnects and object creation (history persistence).
    /// </summary>
    internal class PerforceServiceSession : PerforceServiceBase
    {
        #region Members
        /// <summary>
        /// Password login is delegated to this implementation, so a session authenticates the same
        /// way as the service that made it.
        /// </summary>
        private readonly PerforceServiceBase _serviceImpl;
        /// <summary>
        /// One connection shared by every holder of this session; created lazily by
        /// CreateConnection and replaced when found invalid.
        /// </summary>
        private P4 _connection;
        /// <summary>
        /// Counts extra holders from CreateSession; Dispose only closes the connection once this is
        /// back at 0, so n calls to CreateSession need n+1 Dispose calls.
        /// </summary>
        private uint _connectionRefCount;
        #endregion // Members

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying PerforceServiceOptions
        /// (raw P4API.NET connection).
        /// </summary>
        /// <param name="serviceImpl">PerforceServiceBase <c>Service Implementation</c>.</param>
        /// <param name="options">PerforceServiceOptions instance.</param>
        public PerforceServiceSession(PerforceServiceBase serviceImpl, PerforceServiceOptionsBase options)
            : base(options)
        {
            if (serviceImpl == null)
                throw new ArgumentNullException("serviceImpl");

            _connection = null;
            _connectionRefCount = 0;
            _serviceImpl = serviceImpl;
        }

        /// <summary>
        /// Constructor; specifying PerforceServiceOptions and P4Config file.
        /// (raw P4API.NET connection).
        /// </summary>
        /// <param name="serviceImpl">PerforceServiceBase <c>Service Implementation</c>.</param>
        /// <param name="options">PerforceServiceOptions instance.</param>
        public PerforceServiceSession(PerforceServiceBase serviceImpl, PerforceServiceOptionsBase options, P4Config p4Config)
            : base(options, p4Config)
        {
            if (serviceImpl == null)
                throw new ArgumentNullException("serviceImpl");

            _connection = null;
            _connectionRefCount = 0;
            _serviceImpl = serviceImpl;
        }

        /// <summary>
        /// Constructor; specifying PerforceServiceOptions and raw
        /// command parameters.  (raw P4API.NET connection).
        /// </summary>
        /// <param name="options">PerforceServiceOptions instance.</param>
        /// <param name="workingDirectory">Workspace working directory.</param>
        /// <param name="commandTimeOut">Command timeout.</param>
        public PerforceServiceSession(PerforceServiceBase serviceImpl, PerforceServiceOptionsBase options,
            String workingDirectory, TimeSpan commandTimeOut)
            : this(serviceImpl, options)
        {
            // Set after the chained constructor so these values replace whatever the base
            // constructor took from the options.
            _workingDirectory = workingDirectory;
            _commandTimeout = commandTimeOut;
        }
        #endregion // Constructor(s)

        #region Public Properties
        /// <summary>
        /// Perforce connection port (used to form IPerforceConnectionContext).
        /// </summary>
        public override string PerforceConnectionPort
        {
            get
            {
                // Null is returned while there is no valid connection, so callers must call
                // CreateConnection first to get a port.
                if (_connection != null && _connection.IsConnectionValid())
                    return _connection.Port.Uri;

                return null;
            }
        }
        #endregion // Public Properties

        #region IDisposable Interface
        /// <summary>
        /// Interop Managed Release Mechanism.
        /// </summary>
        public override void Dispose()
        {
            // With holders outstanding Dispose only decrements; the connection is closed by the
            // last Dispose, e.g. after two CreateSession calls the third Dispose closes it.
            if (0 == _connectionRefCount)
            {
                if (null != _connection)
                {
                    _connection.Dispose();
                    // Cleared so a later CreateConnection builds a new connection instead of using
                    // a disposed one.
                    _connection = null;
                }
            }
            else if (_connectionRefCount > 0)
            {
                _connectionRefCount--;
            }
        }
        #endregion // IDisposable Interface

        #region IPerforceService Methods (Raw Connection Support)
        public override IPerforceConnectionContext CreateConnection()
        {
            // Build a connection context which tests and rebuilds the
            // P4.NET connection as required.  For instance the connection
            // could be dropped before we go to use it.
            if (null == _connection || !_connection.IsConnectionValid())
            {
                if (null != _connection)
                {
                    Log.Warning("Perforce connection was invalid. Disposing and recreating connection");
                    _connection.Dispose();
                }
                _connection = CreateRawConnection();
            }
            // The returned context does nothing on Dispose, so callers may dispose it in a using
            // block without closing the shared connection.
            return (new PerforceSessionConnectionContext(_connection));
        }
        #endregion // IPerforceService Methods (Raw Connection Support)

        #region Shared Connections
        /// <summary>
        /// Create shared connection; this increases the ref. count and 
        /// returns the current instance.
        /// </summary>
        /// <returns>IPerforceService2 instance.</returns>
        public override IPerforceService2 CreateSession()
        {
            // Each call must be paired with a Dispose, or the connection is never closed.
            _connectionRefCount++;
            return (this);
        }
        
        /// <summary>
        /// Create shared connection; this increases the ref. count and 
        /// returns the current instance if the specified workspace working 
        /// directory is the same as the current instances.  Otherwise a new
        /// connection is created.
        /// </summary>
        /// <returns>IPerforceService2 instance.</returns>
        public override IPerforceService2 CreateSession(String workingDir)
        {
            // A null or empty directory, or one equal to this session's ignoring case, shares this
            // connection; any other directory gets a new session from the base class with its own
            // connection and count.
            if (String.IsNullOrEmpty(workingDir)
                || this.WorkingDirectory.Equals(workingDir, StringComparison.OrdinalIgnoreCase))
            {
                _connectionRefCount++;
                return (this);
            }
            else
                return (base.CreateSession(workingDir));
        }
        #endregion // Shared Connections

        #region PerforceServiceBase Methods
        /// <summary>
        /// P4.Net password login; expected to be implemented by derived class.
        /// </summary>
        /// <param name="p4">P4 object.</param>
        /// <returns>True if login succeeded, false otherwise.</returns>
        protected internal override bool PasswordLogin(P4 p4)
        {
            return (_serviceImpl.PasswordLogin(p4));
        }
        #endregion // PerforceServiceBase Methods
    }

    /// <summary>
    /// PerforceSessionConnectionContext; used when the
    /// IPerforceService is using a shared connection.
    /// Disposing it leaves the shared connection open.
    /// </summary>
    internal class PerforceSessionConnectionContext : IPerforceConnectionContext
    {
        #region Constructor(s)
        internal PerforceSessionConnectionContext(P4 p4)
        {
            // Null is rejected here so P4 is never null for the context's holder.
            if (null == p4)
                throw new ArgumentNullException("p4");

            this.P4 = p4;
        }
        #endregion // Constructor(s)

        #region IPerforceConnectionContext Implementation
        public P4 P4 { get; private set; }
        public void Dispose()
        {
        }
        #endregion // IPerforceConnectionContext Implementation
    }
} // LORVIVIO.Interop.Perforce namespace
