using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Universal log target that keeps its messages in memory, e.g. for a viewer, and reports
    /// every change to them through <see cref="UniversalBufferChanged"/>.
    /// </summary>
    public class InMemoryUniversalLogTarget :
        LogTargetBase,
        IUniversalLogTarget,
        IDisposable
    {
        #region Nested Types
        /// <summary>
        /// A message held by the target.
        /// </summary>
        public class BufferedMessage
        {
            /// <summary>
            /// Where the message came from (e.g. the log file it was read from).
            /// </summary>
            public String Source { get; private set; }

            public LogLevel Level { get; private set; }

            /// <summary>
            /// Context the message is grouped under.
            /// </summary>
            public String Context { get; private set; }

            /// <summary>
            /// Context the message was logged with.
            /// </summary>
            public String MessageContext { get; private set; }

            public String Message { get; private set; }

            public String FormattedMessage { get; private set; }

            public DateTime Timestamp { get; private set; }

            public BufferedMessage(String source, LogLevel level, String context, String messageContext,
                String message, String formattedMessage, DateTime timestamp)
            {
                this.Source = source;
                this.Level = level;
                this.Context = context;
                this.MessageContext = messageContext;
                this.Message = message;
                this.FormattedMessage = formattedMessage;
                this.Timestamp = timestamp;
            }
        } // BufferedMessage
        #endregion // Nested Types

        #region Events
        /// <summary>
        /// Raised when messages are added to or removed from the buffer.
        /// </summary>
        public event EventHandler<UniversalBufferChangedEventArgs> UniversalBufferChanged;
        #endregion // Events

        #region Member Data
        private readonly List<BufferedMessage> m_buffer = new List<BufferedMessage>();
        private bool m_bDisposed;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Snapshot of the buffered messages, oldest first.
        /// </summary>
        public IEnumerable<BufferedMessage> Buffer
        {
            get
            {
                lock (m_buffer)
                {
                    return (m_buffer.ToArray());
                }
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public InMemoryUniversalLogTarget()
            : base(true, true, true)
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Removes every buffered message.
        /// </summary>
        public void Clear()
        {
            BufferedMessage[] removed;
            lock (m_buffer)
            {
                removed = m_buffer.ToArray();
                m_buffer.Clear();
            }
            if (removed.Length > 0)
                this.OnBufferChanged(new UniversalBufferChangedEventArgs(false, removed));
        }

        /// <summary>
        /// Writes the buffered messages as a universal log document.
        /// </summary>
        public void Serialise(XmlWriter writer)
        {
            IEnumerable<UniversalLogFileBufferedMessage> messages = this.Buffer.Select(item =>
                new UniversalLogFileBufferedMessage(item.Level, item.Context, item.Message, item.FormattedMessage, item.Timestamp));
            UniversalLogFile.TransformToXDocument(messages, null).WriteTo(writer);
        }

        public void Dispose()
        {
            if (m_bDisposed)
                return;
            m_bDisposed = true;
            this.DisposeManagedResources();
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Buffers a message and reports it.
        /// </summary>
        protected void AddLogMessage(String source, String context, String messageContext, LogLevel level,
            String message, String formattedMessage, DateTime timestamp)
        {
            BufferedMessage buffered = new BufferedMessage(source, level, context, messageContext, message, formattedMessage, timestamp);
            lock (m_buffer)
            {
                m_buffer.Add(buffered);
            }
            this.OnBufferChanged(new UniversalBufferChangedEventArgs(true, buffered));
        }

        /// <summary>
        /// Buffers a message from a log.
        /// </summary>
        protected override void ProcessMessageCore(LogMessageEventArgs args)
        {
            this.AddLogMessage(String.Empty, args.Context ?? UniversalLogFile.DefaultContext, args.Context,
                args.Level, args.Message, args.PreformattedMessage, args.Timestamp);
        }

        /// <summary>
        /// Releases the buffer; derived targets release their own resources.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            this.Clear();
        }
        #endregion // Protected Methods

        #region Private Methods
        private void OnBufferChanged(UniversalBufferChangedEventArgs e)
        {
            EventHandler<UniversalBufferChangedEventArgs> handler = this.UniversalBufferChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion // Private Methods
    } // InMemoryUniversalLogTarget
} // LORVIVIO.Base.Logging.Universal namespace
