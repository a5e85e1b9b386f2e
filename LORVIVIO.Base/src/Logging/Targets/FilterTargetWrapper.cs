/*
 * Passes to the wrapped target only the messages whose level is in a given list, keeping their
 * order. A batch with no such messages is not forwarded at all.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    public class FilterTargetWrapper : TargetWrapperBase
    {
        #region Member Data

        /// <summary>
        /// Holds the caller's list itself, not a copy; each message is checked against it with a
        /// linear Contains.
        /// </summary>
        private IList<LogLevel> _supportedLogLevels;
        #endregion // Member Data
        /// <summary>
        /// Initialises a new instance of the <see cref="Targets.FilterTargetWrapper"/> class.
        /// </summary>
        public FilterTargetWrapper(ILogTarget wrappedTarget, IList<LogLevel> supportedLogLevels)
            : base(wrappedTarget)
        {
            if (supportedLogLevels == null)
                throw new ArgumentNullException("supportedLogLevels");
            _supportedLogLevels = supportedLogLevels;
        }

        #region Overridden Core Methods

        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            LogMessage[] newMessages = messages.Where(item => _supportedLogLevels.Contains(item.Level)).ToArray();

            // Skipping empty results means this method never hands the wrapped target an empty
            // batch.
            if (newMessages.Length > 0)
            {
                this.WrappedTarget.ProcessMessages(newMessages);
            }
        }
        #endregion // Overridden Core Methods
    } // FilterTargetWrapper
} // LORVIVIO.Base.Logging.Targets
