using System;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Profiles a block: logs the profile message when created and ends the profile when
    /// disposed, e.g. <c>using (new ProfileContext(log, "Loading.")) { ... }</c>.
    /// </summary>
    public sealed class ProfileContext : IDisposable
    {
        #region Member Data
        private readonly ILog m_log;
        private bool m_bDisposed;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Starts a profile without a context.
        /// </summary>
        public ProfileContext(ILog log, String message, params object[] args)
            : this(log, null, message, args)
        {
        }

        /// <summary>
        /// Starts a profile with a context.
        /// </summary>
        public ProfileContext(ILog log, String context, String message, params object[] args)
        {
            if (log == null)
                throw new ArgumentNullException("log");
            m_log = log;
            m_log.ProfileCtx(context, message, args);
        }
        #endregion // Constructor(s)

        #region IDisposable
        /// <summary>
        /// Ends the profile; only the first call does.
        /// </summary>
        public void Dispose()
        {
            if (m_bDisposed)
                return;
            m_bDisposed = true;
            m_log.ProfileEnd();
        }
        #endregion // IDisposable
    } // ProfileContext
} // LORVIVIO.Base.Logging namespace
