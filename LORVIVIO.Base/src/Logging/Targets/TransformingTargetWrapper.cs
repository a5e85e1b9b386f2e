/*
 * Runs every message through a caller-supplied function, then passes the resulting batch to the
 * wrapped target with one output slot per input position.
 */
using System;
using System.Collections.Concurrent;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    public sealed class TransformingTargetWrapper : TargetWrapperBase
    {
        #region Member Data

        /// <summary>
        /// Maps a message to its replacement; a null result is allowed.
        /// </summary>
        private readonly Func<LogMessage, LogMessage> _transformFunction;
        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="TransformingTargetWrapper"/> class.
        /// </summary>
        public TransformingTargetWrapper(ILogTarget wrappedTarget, Func<LogMessage, LogMessage> transformFunction)
            : base(wrappedTarget)
        {
            this._transformFunction = transformFunction;
        }
        #endregion // Constructor

        #region Overridden Core Methods

        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            // The output array is as long as the input, so positions line up. Where the function
            // returns null, that slot stays null and is still forwarded.
            LogMessage[] newMessages = new LogMessage[messages.Length];
            for (Int32 i = 0; i < messages.Length; i++)
            {
                LogMessage newMessage = this._transformFunction.Invoke(messages[i]);
                if (newMessage != null)
                {
                    newMessages[i] = newMessage;
                }
            }
            // The whole batch is forwarded, even when every slot is null or the input was empty.
            this.WrappedTarget.ProcessMessages(newMessages);
        }
        #endregion // Overridden Core Methods
    } // TransformingTargetWrapper
} // LORVIVIO.Base.Logging.Targets
