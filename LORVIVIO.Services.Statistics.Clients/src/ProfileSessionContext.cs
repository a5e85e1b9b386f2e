using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Clients
{

    /// <summary>
    /// Represents a profiling session that disposes of itself properly so it can be wrapped in as using statement.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ProfileSessionContext<T> : IDisposable where T : ProfileSession, new()
    {
        #region Fields

        /// <summary>
        /// Private field for the <see cref="Log"/> property.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The profile session we're using.
        /// </summary>
        private readonly T _profileSession;

        /// <summary>
        /// The log target that we're attaching to the log for the profile metrics.
        /// </summary>
        private readonly ILogTarget _profileSessionTarget;

        /// <summary>
        /// The statistics server the profile session is sent to.
        /// </summary>
        private readonly IServer _statisticsServer;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileSessionContext{T}"/> class.
        /// </summary>
        /// <param name="log">The log to attach the profiling target to.</param>
        /// <param name="statisticsServer">The statistics server.</param>
        /// <param name="name">The name of the profiling session.</param>
        /// <param name="applicationSessionGuid">The guid of the application session.</param>
        /// <param name="parentProfileSessionGuid">The guid of the profiling session this one is contained within, if this isn't the root.</param>
        public ProfileSessionContext(
            ILog log,
            IServer statisticsServer,
            string name,
            Guid applicationSessionGuid,
            Guid? parentProfileSessionGuid = null)
        {
            _log = log;
            _statisticsServer = statisticsServer;
            // Each context gets a fresh session guid and an empty sample list; the start time is
            // UTC, matching the UTC sample times the target records.
            _profileSession = new T
            {
                ApplicationSessionGuid = applicationSessionGuid,
                Name = name,
                ParentSessionGuid = parentProfileSessionGuid,
                Samples = new List<ProfileSample>(),
                SessionGuid = Guid.NewGuid(),
                StartTime = DateTime.UtcNow
            };
            // The target writes straight into this session object, so samples land in the same
            // instance that is uploaded on dispose.
            ProfileSessionTarget target = new ProfileSessionTarget(_profileSession);
            // Wrapping the target in an async wrapper keeps profile message handling off the
            // logging caller's thread.
            _profileSessionTarget = new AsyncTargetWrapper(target);
            // From here on every ProfileBegin and ProfileEnd message on this log is recorded into
            // the session until it is disposed.
            _log.AttachTarget(_profileSessionTarget);
        }
        #endregion

        #region Disposed Members

        /// <summary>
        /// Private field for the <see cref="Disposed"/> property.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        protected bool Disposed
        {
            get
            {
                return _disposed;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the log this profile session is attached to.
        /// </summary>
        protected ILog Log
        {
            get
            {
                return _log;
            }
        }

        /// <summary>
        /// Gets the profile session.
        /// </summary>
        protected T ProfileSession
        {
            get
            {
                return _profileSession;
            }
        }
        #endregion

        #region Implemented Interface Methods
        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose returns early, so the session is uploaded at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The target is detached before it is shut down so no new messages reach it while
                // it finishes.
                _log.DetachTarget(_profileSessionTarget);
                // Shutdown comes before the end time and upload so queued messages are processed
                // and their samples are in the session when it is sent.
                _profileSessionTarget.Shutdown();

                _profileSession.EndTime = DateTime.UtcNow;

                try
                {
                    // A new net.tcp client is created per upload, so nothing but the server needs
                    // to live as long as the context.
                    ProfileSessionClient client = new ProfileSessionClient(_statisticsServer, Uri.UriSchemeNetTcp, _log);
                    client.AddSession(_profileSession);
                }
                catch (Exception ex)
                {
                    // Upload failures are logged as a warning rather than rethrown, so leaving a
                    // using block never throws because the server is unreachable.
                    _log.ToolExceptionAsWarning(ex, "Unable to send profile session to the statistics server.");
                }
            }

            // Marked disposed even when disposing is false, so a later call does not try to
            // upload.
            _disposed = true;
        }
        #endregion
    } // ProfileSessionContext<T>
}
