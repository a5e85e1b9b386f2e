using System.Collections.ObjectModel;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    using LogFile = LORVIVIO.Base.Logging.Model.LogFile;

    /// <summary>
    /// In-memory log target, useful for when a viewer needs to be used.
    /// </summary>
    public class MemoryTarget : LogTargetBase
    {
        #region Constants
        /// <summary>
        /// Default maximum number of log messages to buffer.
        /// </summary>
        private const int DefaultMessageBufferSize = 10000;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Maximum number of log messages to buffer.
        /// </summary>
        private int _bufferSize;

        /// <summary>
        /// Collection of log messages.
        /// </summary>
        private readonly ObservableCollection<LogMessage> _messages;
        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Creates a memory target holding up to the given number of messages.
        /// </summary>
        /// <param name="bufferSize"></param>
        public MemoryTarget(int bufferSize = DefaultMessageBufferSize)
            : base(true, true, true)
        {
            this._bufferSize = bufferSize;
            this._messages = new ObservableCollection<LogMessage>();
        }
        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Memory target buffer size.
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set
            {
                // Shrinking trims the oldest messages immediately. Each removal raises a
                // collection change notification.
                if (value == _bufferSize) return;
                _bufferSize = value;
                while (_messages.Count > _bufferSize)
                    _messages.RemoveAt(0);
            }
        }

        /// <summary>
        /// Messages in the memory log target.
        /// </summary>
        public ObservableCollection<LogMessage> Messages
        {
            get { return (_messages); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// The buffered messages at an error level (tool exception, tool error or error).
        /// </summary>
        public System.Collections.Generic.IEnumerable<LogMessage> GetErrors()
        {
            return System.Linq.Enumerable.Where(this._messages, m => m.Level == LogLevel.ToolException ||
                m.Level == LogLevel.ToolError || m.Level == LogLevel.Error);
        }
        #endregion // Methods

        #region Target Overrides
        /// <summary>
        /// Process a log message.
        /// </summary>
        /// <param name="e"></param>
        protected override void ProcessMessageCore(LogMessageEventArgs e)
        {
            // Drops the oldest message to keep the count at the buffer size. Because this checks
            // for equality, a buffer of 0 or a count already above the limit is never trimmed
            // here.
            if (this._messages.Count == this._bufferSize && this._messages.Count > 0)
                this._messages.RemoveAt(0);
            // Every message from this target is stored under the default context.
            this._messages.Add(new LogMessage(e, LogFile.DefaultSystemContext));
        }
        #endregion // Target Overrides
    }

} // LORVIVIO.Base.Logging.Targets namespace
