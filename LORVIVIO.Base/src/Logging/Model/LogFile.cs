using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Simple log file that can be loaded and saved; the Xml, Text and Zip formats read into
    /// classes derived from it.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Context name used for messages without a system context.
        /// </summary>
        public const String DefaultSystemContext = "Default";

        #region Constants
        private const String XmlContextElem = "context";
        private const String XmlMachineAttr = "machine";
        private const String XmlNameAttr = "name";

        /// <summary>
        /// Root Xml element name.
        /// </summary>
        private const String XmlRootElem = "ulog";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Log file machine name.
        /// </summary>
        private String _machineName;

        /// <summary>
        /// Log file username.
        /// </summary>
        private String _userName;

        /// <summary>
        /// List of log file messages.
        /// </summary>
        private readonly IList<LogMessage> _messages = new List<LogMessage>();
        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LogFile()
        {
            this._userName = Environment.UserName;
            this._machineName = Environment.MachineName;
        }

        /// <summary>
        ///     Private constructor; loading from a stream.
        /// </summary>
        /// <param name="stream"></param>
        private LogFile(Stream stream, LogFileLoadOptions loadOptions)
        {
            // A null RestrictToLevels means every defined level is accepted, so a filter is always
            // in place when reading.
            ISet<LogLevel> logLevels = new HashSet<LogLevel>();
            if (loadOptions.RestrictToLevels != null)
                logLevels.AddRange(loadOptions.RestrictToLevels);
            else logLevels.AddRange(Enum.GetValues(typeof(LogLevel)) as LogLevel[]);

            // Set once MaxMessageCount messages are read. Reading then stops in the middle of the
            // document, so the closing elements are deliberately left unread.
            bool complete = false;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // Whitespace between elements is dropped so MoveToContent lands directly on the next
            // element or end tag.
            readerSettings.IgnoreWhitespace = true;
            using (XmlReader logFileReader = XmlReader.Create(stream, readerSettings))
            {
                // Moves to the root element so its user and machine attributes can be read before
                // the start tag is consumed.
                logFileReader.MoveToContent();
                _userName = logFileReader.GetAttribute(XmlNameAttr);
                _machineName = logFileReader.GetAttribute(XmlMachineAttr);
                // Throws if the root element is not named "ulog". The root is consumed here, so
                // every following element is read as a context.
                bool emptyRoot = logFileReader.IsEmptyElement;
                logFileReader.ReadStartElement(XmlRootElem);
                // Each pass reads one context element. The loop ends at the root's end tag or when
                // the message limit is reached.
                while (logFileReader.MoveToContent() == XmlNodeType.Element && !complete)
                {
                    // The context name must be read before ReadStartElement moves the reader past
                    // the element's attributes.
                    String context = logFileReader.GetAttribute(XmlNameAttr);
                    logFileReader.ReadStartElement(XmlContextElem);
                    while (logFileReader.MoveToContent() == XmlNodeType.Element && !complete)
                    {
                        // Each message element's name encodes its level, so filtering happens
                        // before the message body is parsed.
                        LogLevel nodeLogLevel = LogLevelUtils.GetLogLevelFromXmlElementName(logFileReader.Name);
                        if (logLevels.Contains(nodeLogLevel))
                        {
                            // LogMessage reads its own element from the reader, which must leave
                            // the reader on the node after it.
                            _messages.Add(new LogMessage(logFileReader, context));
                            // With the default limit of UInt32.MaxValue this never triggers in
                            // practice. With a limit of 1, loading stops at the first matching
                            // message.
                            if (_messages.Count >= loadOptions.MaxMessageCount)
                                complete = true;
                        }
                        else logFileReader.Skip();
                    }

                    // Closing tags are consumed only after a full read. After an early stop the
                    // reader is positioned inside a message list, so consuming them would fail.
                    if (!complete)
                        logFileReader.ReadEndElement();
                }

                if (!complete && !emptyRoot)
                    logFileReader.ReadEndElement();
            }
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        ///     Log file machine name.
        /// </summary>
        public String MachineName
        {
            get
            {
                return (_machineName);
            }
            protected set
            {
                _machineName = value;
            }
        }

        /// <summary>
        ///     Log file messages.
        /// </summary>
        public IList<LogMessage> Messages
        {
            get
            {
                return (_messages);
            }
        }

        /// <summary>
        ///     Log file username.
        /// </summary>
        public String UserName
        {
            get
            {
                return (_userName);
            }
            protected set
            {
                _userName = value;
            }
        }
        #endregion // Properties

        #region Static Member Functions
        /// <summary>
        ///     Determine whether a log fille contains errors.
        /// </summary>
        /// <param name="filepath">
        ///     File path to load log from.
        /// </param>
        /// <returns>
        ///     True if log contains any Error level log entries.
        /// </returns>
        public static bool ContainsErrors(string filepath)
        {
            // A limit of 1 makes this an existence check: the reader stops at the first matching
            // message instead of parsing the whole file.
            LogFileLoadOptions loadOptions = new LogFileLoadOptions() { MaxMessageCount = 1 };
            // The default level value is treated as an error alongside ToolError and Error.
            loadOptions.RestrictToLevels = new[] { LogLevel.ToolError, LogLevel.Error, default(LogLevel) };
            LogFile loadedLog = LogFile.Load(filepath, loadOptions);
            return loadedLog.Messages.Any();
        }

        /// <summary>
        ///     Determine whether a log fille contains warnings.
        /// </summary>
        /// <param name="filepath">
        ///     File path to load log from.
        /// </param>
        /// <returns>
        ///     True if log contains any Warning level log entries.
        /// </returns>
        public static bool ContainsWarnings(String filepath)
        {
            LogFileLoadOptions loadOptions = new LogFileLoadOptions() { MaxMessageCount = 1 };
            loadOptions.RestrictToLevels = new[] { LogLevel.Warning };
            LogFile loadedLog = LogFile.Load(filepath, loadOptions);
            return loadedLog.Messages.Any();
        }

        /// <summary>
        /// Gets the number of errors contained with the log file
        /// </summary>
        /// <param name="filepath">The filepath to the log file to get the error count from</param>
        /// <returns>The number of error messages within the log file</returns>
        public static int GetErrorCount(String filepath)
        {
            LogFileLoadOptions loadOptions = new LogFileLoadOptions();
            // Uses the same level set as ContainsErrors so that the count and the check agree.
            loadOptions.RestrictToLevels = new[] { LogLevel.ToolError, LogLevel.Error, default(LogLevel) };
            LogFile loadedLog = LogFile.Load(filepath, loadOptions);
            
            return loadedLog.Messages.Count;
        }

        /// <summary>
        /// Gets the number of warnings contained with the log file
        /// </summary>
        /// <param name="filepath">The filepath to the log file to get the warning count from</param>
        /// <returns>The number of warning messages within the log file</returns>
        public static int GetWarningCount(String filepath)
        {
            LogFileLoadOptions loadOptions = new LogFileLoadOptions();
            loadOptions.RestrictToLevels = new[] { LogLevel.Warning };
            LogFile loadedLog = LogFile.Load(filepath, loadOptions);
            return loadedLog.Messages.Count;
        }

        /// <summary>
        ///     Load log from a file path.
        /// </summary>
        /// <param name="filepath">Log filepath.</param>
        /// <returns>Log file.</returns>
        public static LogFile Load(String filepath)
        {
            LogFileLoadOptions loadOptions = new LogFileLoadOptions();
            return LogFile.Load(filepath, loadOptions);
        }

        /// <summary>
        ///     Load log from a file path.
        /// </summary>
        /// <param name="filepath">Log filepath.</param>
        /// <param name="loadOptions">Load options.</param>
        /// <returns>Log file.</returns>
        public static LogFile Load(String filepath, LogFileLoadOptions loadOptions)
        {
            // Without a format the file is read by its extension.
            if (!loadOptions.Format.HasValue)
            {
                loadOptions = loadOptions.DeepClone();
                loadOptions.Format = LogFileExtensions.GetFileFormatForExtension(filepath);
            }

            // The stream is disposed after loading. This is safe because loading reads every
            // message eagerly in the constructor.
            using (FileStream fs = File.OpenRead(filepath))
            {
                return (LogFile.Load(fs, loadOptions));
            }
        }

        /// <summary>
        ///     Load log from a stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <returns>Log file.</returns>
        public static LogFile Load(Stream stream)
        {
            LogFileLoadOptions loadOptions = new LogFileLoadOptions();
            return (LogFile.Load(stream, loadOptions));
        }

        /// <summary>
        ///     Load log from a stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <param name="loadOptions">Load options.</param>
        /// <returns>Log file.</returns>
        public static LogFile Load(Stream stream, LogFileLoadOptions loadOptions)
        {
            // Without a format the stream is read as XML.
            switch (loadOptions.Format ?? LogFileFormat.Xml)
            {
                case LogFileFormat.Text:
                    return (new TextLogFile(stream, loadOptions));
                case LogFileFormat.Zip:
                    return (new ZipLogFile(stream, loadOptions));
                default:
                    return (new XmlLogFile(stream, loadOptions));
            }
        }
        #endregion // Static Member Functions

        #region Public Functions
        /// <summary>
        ///     Save log file to a file path.
        /// </summary>
        /// <param name="filepath">Filepath to save to.</param>
        public void Save(String filepath)
        {
            LogFileSaveOptions saveOptions = new LogFileSaveOptions();
            this.Save(filepath, saveOptions);
        }

        /// <summary>
        ///     Save log file to a file path.
        /// </summary>
        /// <param name="filepath">Filepath to save to.</param>
        /// <param name="saveOptions">Save options.</param>
        public void Save(String filepath, LogFileSaveOptions saveOptions)
        {
            // FileMode.Create truncates any existing file, and FileShare.None blocks other readers
            // while the file is being written.
            using (FileStream fs = File.Open(filepath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                this.Save(fs, saveOptions);
            }
        }

        /// <summary>
        ///     Save log file to a stream.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        public void Save(Stream stream)
        {
            LogFileSaveOptions saveOptions = new LogFileSaveOptions();
            this.Save(stream, saveOptions);
        }

        /// <summary>
        ///     Save log file to a stream.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        /// <param name="saveOptions">Save options.</param>
        public void Save(Stream stream, LogFileSaveOptions saveOptions)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            // Newlines are written as character entities, so line breaks inside attribute values
            // survive a reload.
            writerSettings.NewLineHandling = NewLineHandling.Entitize;
            // Invariant culture keeps numbers and dates in the file independent of the machine's
            // regional settings.
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            using (XmlWriter logFileWriter = XmlWriter.Create(stream, writerSettings))
            {
                logFileWriter.WriteStartDocument();
                logFileWriter.WriteStartElement(XmlRootElem);
                logFileWriter.WriteAttributeString(XmlNameAttr, this._userName);
                logFileWriter.WriteAttributeString(XmlMachineAttr, this._machineName);

                // One context element is written per distinct SystemContext, in order of first
                // appearance. This matches the structure the loading constructor expects. Messages
                // from the same context that are not adjacent are merged into one group.
                IEnumerable<IGrouping<String, LogMessage>> results = _messages.GroupBy(item => item.SystemContext);
                foreach (IGrouping<String, LogMessage> result in results)
                {
                    logFileWriter.WriteStartElement(XmlContextElem);
                    logFileWriter.WriteAttributeString(XmlNameAttr, result.Key);
                    foreach (LogMessage message in result)
                    {
                        // The element name carries the message level, which is how loading
                        // recovers it and filters on it.
                        logFileWriter.WriteStartElement(LogLevelUtils.GetXmlElementName(message.Level));
                        message.Serialise(logFileWriter, formatProvider);
                        logFileWriter.WriteEndElement();
                    }
                    logFileWriter.WriteEndElement();
                }

                logFileWriter.WriteEndElement();
                logFileWriter.WriteEndDocument();
            }
        }

        /// <summary>
        ///     Save log file to a stream in the given format.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        /// <param name="format">File format.</param>
        public void Save(Stream stream, LogFileFormat format)
        {
            this.Save(stream, format, new LogFileSaveOptions());
        }

        /// <summary>
        ///     Save log file to a stream in the given format; the stream is left open.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        /// <param name="format">File format.</param>
        /// <param name="saveOptions">Save options; no level restriction saves every level.</param>
        public void Save(Stream stream, LogFileFormat format, LogFileSaveOptions saveOptions)
        {
            LogFileSaveOptions options = new LogFileSaveOptions();
            options.RestrictToLevels = saveOptions.RestrictToLevels ?? (LogLevel[])Enum.GetValues(typeof(LogLevel));
            switch (format)
            {
                case LogFileFormat.Text:
                    using (TextLogFileWriter writer = new TextLogFileWriter(stream))
                        writer.Write(this, options);
                    break;
                case LogFileFormat.Zip:
                    using (ZipLogFileWriter writer = new ZipLogFileWriter(stream, true))
                        writer.Write(this, options);
                    break;
                default:
                    using (XmlLogFileWriter writer = new XmlLogFileWriter(stream))
                        writer.Write(this, options);
                    break;
            }
        }
        #endregion // Public Functions
    }

} // LORVIVIO.Base.Logging.Model namespace
