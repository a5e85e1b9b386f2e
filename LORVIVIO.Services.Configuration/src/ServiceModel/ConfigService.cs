/*
 * Base class for services that hold one server of type TServer and a log. Derived services run
 * their operations through ExecuteAction. It records any exception in the log and then rethrows
 * it, so callers still see the original failure.
 */
namespace LORVIVIO.Services.Configuration.ServiceModel
{
    using System;

    using LORVIVIO.Base.Logging;

    public abstract class ConfigService<TServer>
        where TServer : IServer
    {
        #region Fields
        private readonly ILog _log;

        private readonly TServer _server;
        #endregion Fields

        #region Constructors
        protected ConfigService(TServer server, ILog log)
        {
            _log = log;
            _server = server;
        }
        #endregion Constructors

        #region Properties
        public TServer Server
        {
            get { return (_server); }
        }

        /// <summary>
        /// Log object.
        /// </summary>
        protected ILog Log
        {
            get { return (_log); }
        }
        #endregion Properties

        #region Controller Methods
        protected void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _log.ToolException(e, "Unhandled exception while performing operation.");
                // A bare throw rethrows the same exception with its original stack trace, so
                // logging never hides or replaces the failure.
                throw;
            }
        }

        /// <summary>
        /// Uses the same log-and-rethrow handling as the void overload, but returns the action's
        /// result to the caller.
        /// </summary>
        protected T ExecuteAction<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                _log.ToolException(e, "Unhandled exception while performing operation.");
                throw;
            }
        }
        #endregion Controller Methods
    }
} // LORVIVIO.Services.Configuration.ServiceModel namespace
