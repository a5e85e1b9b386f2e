#region Imports
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Model;
#endregion // Imports

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Represents a <see cref="ILogTarget"/> proxy that allows any exceptions thrown by the wrapped target to be retrieved later after logging has completed.
    /// </summary>
    public sealed class DeferredExceptionTargetWrapper : TargetWrapperBase
    {
        #region Fields
        /// <summary>
        /// This list is also the lock object for every access to the exceptions, because
        /// ProcessMessagesCore can run on several threads at once.
        /// </summary>
        private readonly ICollection<Exception> _exceptions;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredExceptionTargetWrapper"/> class.
        /// </summary>
        /// <param name="wrappedTarget">The wrapped target.</param>
        public DeferredExceptionTargetWrapper(ILogTarget wrappedTarget) : base(wrappedTarget)
        {
            this._exceptions = new List<Exception>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns an <see cref="AggregateException"/> containing any exceptions thrown by the wrapped target.
        /// </summary>
        /// <returns>An aggregate exception containing one or more exceptions.</returns>
        public AggregateException GetExceptions()
        {
            lock (this._exceptions)
            {
                // Returns null rather than an empty aggregate when nothing has failed, so callers
                // must check for null.
                if (!this._exceptions.Any())
                {
                    return null;
                }

                // The AggregateException copies the list, so a later ClearExceptions does not
                // change an exception already returned.
                return new AggregateException(this._exceptions);
            }
        }

        /// <summary>
        /// Clears any exceptions captured by this target.
        /// </summary>
        public void ClearExceptions()
        {
            lock (this._exceptions)
            {
                this._exceptions.Clear();
            }
        }

        /// <summary>
        /// Passes the messages to the wrapped target and captures any exception it throws.
        /// </summary>
        /// <param name="messages">The messages to process.</param>
        protected override sealed void ProcessMessagesCore(params LogMessage[] messages)
        {
            try
            {
                // Any exception from the wrapped target is recorded and swallowed, so logging
                // callers never see the failure until they call GetExceptions.
                this.WrappedTarget.ProcessMessages(messages);
            }
            catch (Exception ex)
            {
                lock (this._exceptions)
                {
                    this._exceptions.Add(ex);
                }
            }
        }
        #endregion
    } // LORVIVIO.Base.Logging.Targets.DeferredExceptionTargetWrapper {Class}
} // LORVIVIO.Base.Logging.Targets {Namespace}
