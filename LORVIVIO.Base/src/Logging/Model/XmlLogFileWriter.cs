using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Writes the log file to an XML file.
    /// </summary>
    internal sealed class XmlLogFileWriter : IDisposable
    {
        #region Fields
        private readonly StreamWriter _streamWriter;
        private readonly XmlWriter _writer;
        private bool _isDisposed;
        #endregion Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlLogFileWriter"/> class.
        /// </summary>
        /// <param name="stream"></param>
        /// The stream that the writing resource points at.
        public XmlLogFileWriter(Stream stream)
        {
            // Make sure the arguments are valid
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Create the streamWriter and the xml writer used to actually write the new file
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Entitize writes line breaks as character references, so multi-line message text and
            // attribute values keep their exact line breaks when the file is read back.
            settings.NewLineHandling = NewLineHandling.Entitize;

            // Encoding.UTF8 writes a byte order mark at the start of the stream.
            _streamWriter = new StreamWriter(stream, System.Text.Encoding.UTF8);
            _writer = XmlWriter.Create(_streamWriter, settings);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="XmlLogFileWriter"/> class.
        /// </summary>
        ~XmlLogFileWriter()
        {
            Dispose(false);
        }
        #endregion Constructor(s)

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Disposes the XML based log file writer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Writes the specified log file to the XML file.
        /// </summary>
        /// <param name="file"></param>
        /// The log file to write.
        /// <param name="saveOptions"></param>
        /// The save options to use when writing it to the file.
        internal void Write(LogFile file, LogFileSaveOptions saveOptions)
        {
            // Cache the format provider for later use
            IFormatProvider provider = CultureInfo.InvariantCulture;

            // Write out the basic document information
            _writer.WriteStartDocument();
            _writer.WriteStartElement("ulog");
            _writer.WriteAttributeString("name", file.UserName);
            _writer.WriteAttributeString("machine", file.MachineName);

            // Group the messages by context
            IEnumerable<IGrouping<string, LogMessage>> grouppedLogMessages =
                file.Messages.
                Where(item => saveOptions.RestrictToLevels == null || saveOptions.RestrictToLevels.Contains(item.Level)).
                GroupBy(item => item.SystemContext ?? "Default");

            // Go through all the messages
            foreach (IGrouping<string, LogMessage> groupping in grouppedLogMessages)
            {
                _writer.WriteStartElement("context");
                _writer.WriteAttributeString("name", groupping.Key);

                foreach (LogMessage message in groupping)
                {
                    // The element name comes from the level, and the message is written inside it
                    // as attributes followed by text.
                    _writer.WriteStartElement(LogLevelUtils.GetXmlElementName(message.Level));
                    Write(message, provider);
                    _writer.WriteEndElement();
                }

                _writer.WriteEndElement();
            }

            _writer.WriteEndElement();
            _writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes the specified logging message to the XML file.
        /// </summary>
        /// <param name="message"></param>
        internal void Write(LogMessage message)
        {
            // Cache the format provider for later use
            IFormatProvider provider = CultureInfo.InvariantCulture;
            // The caller must already have an element open, because this writes attributes and
            // text into whatever element is current.
            Write(message, provider);
        }

        /// <summary>
        /// Disposes the object. Called from either the finalizer or dispose methods.
        /// </summary>
        /// <param name="disposing">
        /// If true managed and unmanaged resources can be disposed, if false only unmanaged resources can be disposed.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // On the finalizer path the writer is left alone, because managed objects may
                // already have been finalized.
                if (disposing)
                {
                    _writer.Dispose();
                }
            }
            finally
            {
                // Set in finally so a throwing dispose still counts as done and is never retried.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Replaces any illegal xml characters with the characters provided.
        /// </summary>
        /// <param name="text"></param>
        /// The text to search.
        /// <param name="replacement"></param>
        /// The character that the illegal characters will get changed to.
        /// <returns></returns>
        /// A string that contains the replaced characters.
        private string ReplaceInvalidChars(string text, char replacement = '×')
        {
            return
                new string(
                text.
                Select(ch => global::System.Xml.XmlConvert.IsXmlChar(ch) ? ch : replacement).
                ToArray());
        }

        /// <summary>
        /// Writes the specified logging message to the XML file using the specified format provider.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="provider"></param>
        private void Write(LogMessage message, IFormatProvider provider)
        {
            // Some of them we need to filter out if they are null as we don't want them in the log
            _writer.WriteAttributeString("timestamp_ticks", message.Timestamp.Ticks.ToString(provider));
            if (message.Context != null)
            {
                _writer.WriteAttributeString("context", message.Context);
            }

            if (message.MessageCode != null)
            {
                _writer.WriteAttributeString("code", message.MessageCode.ToString());
            }

            if (message.ProfileId.HasValue)
            {
                _writer.WriteAttributeString("profileId", message.ProfileId.ToString());
            }

            if (message.TaskId.HasValue)
            {
                _writer.WriteAttributeString("task", message.TaskId.ToString());
            }

            if (message.Thread != null)
            {
                _writer.WriteAttributeString("thread", message.Thread);
            }

            if (message.Message != null)
            {
                // Only the message text is filtered for invalid XML characters before it is
                // written as element content.
                string messageText = this.ReplaceInvalidChars(message.Message);
                _writer.WriteValue(messageText);
            }
        }
        #endregion Methods
    } // LORVIVIO.Base.Logging.Model.XmlLogFileWriter
}
