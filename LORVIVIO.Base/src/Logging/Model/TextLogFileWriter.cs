using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LORVIVIO.Base.Logging.Model
{

    /// <summary>
    /// Object capable of serialising managed log message to a Text file format.
    /// </summary>
    internal sealed class TextLogFileWriter : IDisposable
    {
        private const int DefaultBufferSize = 1024;

        private readonly StreamWriter _writer;
        private bool _isDisposed;


        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="TextLogFileWriter" />
        /// class.
        /// </summary>
        /// <param name="stream">
        /// Stream to write into.
        /// </param>
        internal TextLogFileWriter(Stream stream)
        {
            if (null == stream)
                throw new ArgumentNullException("stream");

            // leaveOpen is true, so disposing this writer flushes buffered text but leaves the
            // stream open; the caller still owns the stream and must close it.
            _writer = new StreamWriter(stream, Encoding.UTF8, DefaultBufferSize, true);
        }
        #endregion // Constructor(s)

        #region Destructor
        /// <summary>
        /// Finalizes an instance of the <see cref="TextLogFileWriter"/> class.
        /// </summary>
        ~TextLogFileWriter()
        {
            Dispose(false);
        }
        #endregion // Destructor

        #region Public Properties
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion // Public Properties

        #region Public Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// Writes file message collection to text file profile log.
        /// </summary>
        internal void Write(LogFile file, LogFileSaveOptions saveOptions)
        {
            IFormatProvider provider = CultureInfo.InvariantCulture;
            // Only levels listed in RestrictToLevels are written, in message order; an empty list
            // writes nothing.
            foreach (LogMessage message in file.Messages.Where(item => saveOptions.RestrictToLevels == null || saveOptions.RestrictToLevels.Contains(item.Level)))
            {
                Write(message, provider);
            }
        }

        /// <summary>
        /// Writes the message into the underlying writer.
        /// </summary>
        /// <param name="message">
        /// Message that needs to be written into the file.
        /// </param>
        internal void Write(LogMessage message)
        {
            IFormatProvider provider = CultureInfo.InvariantCulture;
            Write(message, provider);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">
        /// Method call has been issued explicitly by the user.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            try
            {
                // On the finalizer path the writer is not touched and is never flushed, so text
                // still buffered is lost unless Dispose is called.
                if (disposing)
                    _writer.Dispose();
            }
            finally
            {
                // The object counts as disposed even when the writer's Dispose throws, so a second
                // call does not retry.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Writes a log message object to a string then outputs it to
        /// the writer.
        /// </summary>
        /// <param name="message">
        /// Message to write out.
        /// </param>
        /// <param name="provider">
        /// Their formatting for different culture.
        /// </param>
        private void Write(LogMessage message, IFormatProvider provider)
        {
            StringBuilder sb = new StringBuilder();

            // Raw ticks, not a formatted date, so the output is the same in every culture.
            sb.AppendFormat(provider, "[{0}] ", message.Timestamp.Ticks);

            if (message.Level != LogLevel.Info)
                sb.AppendFormat(provider, "{0}: ", message.Level);

            // A task id takes precedence over the thread; with neither, no angle part is written.
            if (message.TaskId != null)
                sb.AppendFormat(provider, "<{0}> ", message.TaskId.Value);
            else if (message.Thread != null)
                sb.AppendFormat(provider, "<{0}> ", message.Thread);

            bool hasSys = !String.IsNullOrEmpty(message.SystemContext);
            bool hasRequest = !String.IsNullOrEmpty(message.Context);
            // Both separators are written whenever any part is present, so each field keeps its
            // position: a profile id of 7 alone gives "[||7] ".
            if (hasSys || hasRequest || message.ProfileId != null)
            {
                sb.Append("[");
                if (hasSys) sb.Append(message.SystemContext);
                sb.Append("|");
                if (hasRequest) sb.Append(message.Context);
                sb.Append("|");
                if (message.ProfileId != null)
                    sb.Append(message.ProfileId);
                sb.Append("] ");
            }

            if (message.MessageCode != null)
                sb.AppendFormat(provider, "{{{0}}} ", message.MessageCode);

            if (!String.IsNullOrEmpty(message.Message))
                sb.AppendFormat(provider, "{0}", message.Message);

            _writer.WriteLine(sb.ToString());
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.Logging.Model namespace
