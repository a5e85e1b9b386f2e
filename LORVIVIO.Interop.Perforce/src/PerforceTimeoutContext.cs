using System;

namespace LORVIVIO.Interop.Perforce
{

    /// <summary>
    /// Implements the IPerforceTimeoutContext interface; this
    /// sets and reverts command timeout.
    /// </summary>
    internal class PerforceTimeoutContext : IPerforceTimeoutContext
    {
        #region Members
        private readonly TimeSpan _timeout;
        /// <summary>
        /// Captured before the new value is applied so Dispose can put it back, which lets nested
        /// contexts unwind in reverse order.
        /// </summary>
        private readonly TimeSpan _previousTimeout;
        private readonly IPerforceService2 _service;
        #endregion // Members

        #region Constructor(s)
        /// <summary>
        /// Constructor; save previous timeout set new command timeout.
        /// </summary>
        /// <param name="service">PerforceService instance.</param>
        /// <param name="timeout">Command timeout.</param>
        internal PerforceTimeoutContext(IPerforceService2 service, TimeSpan timeout)
        {
            if (null == service)
                throw new ArgumentNullException("service");

            _service = service;
            _timeout = timeout;
            // Read through the interface, so services not derived from PerforceServiceBase are
            // captured here but never changed.
            _previousTimeout = _service.CommandTimeout;

            // Save previous timeout and change timeout for this context.
            // Allows nested contexts, though seems pretty pointless as nobody
            // would do that.
            if (_service is PerforceServiceBase)
                ((PerforceServiceBase)_service).CommandTimeout = _timeout;
        }
        #endregion // Constructor(s)

        #region Public Properties
        /// <summary>
        /// Return command timeout. 
        /// </summary>
        public TimeSpan Timeout
        {
            get { return (_timeout); }
        }
        #endregion // Public Properties

        #region IDisposable Interface
        /// <summary>
        /// Restore previous command timeout.
        /// </summary>
        public void Dispose()
        {
            // Reset command timeout back to previous value we stored.
            // Allows nested contexts.
            if (_service is PerforceServiceBase)
                ((PerforceServiceBase)_service).CommandTimeout = _previousTimeout;
        }
        #endregion // IDisposable Interface
    }

} // LORVIVIO.Interop.Perforce namespace
