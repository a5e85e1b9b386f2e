using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Universal
{
    using LogFile = LORVIVIO.Base.Logging.Model.LogFile;

    /// <summary>
    /// Log target that writes the messages of a log to a universal log (.ulog) file: a "ulog"
    /// root holding one "context" element per context name, each holding one element per
    /// message, named after its level. Messages are buffered and written when the flush mode
    /// says so, on <see cref="Flush"/> and at shutdown.
    /// </summary>
#pragma warning disable 612, 618
    public class UniversalLogFile :
        LogTargetBase,
        IUniversalLogFile,
        IUniversalLogReadable
    {
        #region Constants
        /// <summary>
        /// Context name used for messages logged without a context.
        /// </summary>
        public const String DefaultContext = "Default";

        private const String XmlRootElem = "ulog";
        private const String XmlContextElem = "context";
        private const String XmlNameAttr = "name";
        private const String XmlMachineAttr = "machine";
        private const String XmlVersionAttr = "version";
        private const String XmlContextAttr = "context";
        private const String XmlTimestampAttr = "timestamp";
        private const String XmlTimestampTicksAttr = "timestamp_ticks";
        #endregion // Constants

        #region Events
        /// <summary>
        /// Raised for every message this file receives.
        /// </summary>
        public event UniversalLogMsgEventHandler MessageLogged;
        #endregion // Events

        #region Member Data
        private readonly String m_sFilename;
        private readonly FlushMode m_flushMode;
        private readonly List<UniversalLogFileBufferedMessage> m_bufferedMessages = new List<UniversalLogFileBufferedMessage>();
        private readonly Object m_flushLock = new Object();
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Full path of the log file.
        /// </summary>
        public String Filename
        {
            get { return (m_sFilename); }
        }

        /// <summary>
        /// Message levels that make the file write at once.
        /// </summary>
        public FlushMode FlushMode
        {
            get { return (m_flushMode); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Opens a universal log file, keeping what it holds; new messages are added to it.
        /// </summary>
        public UniversalLogFile(String filename)
            : this(filename, FileMode.OpenOrCreate, FlushMode.Default)
        {
        }

        /// <summary>
        /// Opens a universal log file; Create and CreateNew start it empty at once, other modes
        /// keep its messages.
        /// </summary>
        public UniversalLogFile(String filename, FileMode appendMode, FlushMode flushMode)
            : base(true, true, false)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            m_sFilename = Path.GetFullPath(filename);
            m_flushMode = flushMode;
            if (appendMode == FileMode.Create || appendMode == FileMode.CreateNew)
                this.Write(true);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Writes the buffered messages to the file.
        /// </summary>
        public override void Flush()
        {
            this.Write(false);
        }

        /// <summary>
        /// Copies the log file (with everything logged so far) to a destination.
        /// </summary>
        public void Copy(String destination, bool overwrite = true)
        {
            this.Flush();
            lock (m_flushLock)
            {
                File.Copy(this.Filename, destination, overwrite);
            }
        }
        #endregion // Public Methods

        #region IUniversalLogReadable
        public int GetNumMessages()
        {
            return (this.ReadMessages().Count());
        }

        public int GetNumContexts()
        {
            return (this.ReadMessages().Select(item => item.Context).Distinct().Count());
        }

        /// <summary>
        /// Messages from index start up to and including index end; an end of -1 means the last.
        /// </summary>
        public UniversalLogMessage[] GetMessages(int start = 0, int end = -1)
        {
            UniversalLogFileBufferedMessage[] messages = this.ReadMessages().ToArray();
            int last = (end < 0 || end >= messages.Length) ? messages.Length - 1 : end;
            List<UniversalLogMessage> result = new List<UniversalLogMessage>();
            for (int i = System.Math.Max(start, 0); i <= last; ++i)
            {
                UniversalLogFileBufferedMessage message = messages[i];
                result.Add(new UniversalLogMessage(LogLevelUtils.GetXmlElementName(message.Level),
                    message.Context, message.Message, String.Empty, message.Timestamp));
            }
            return (result.ToArray());
        }

        public Uri GetResource()
        {
            return (new Uri(this.Filename));
        }
        #endregion // IUniversalLogReadable

        #region Static Methods
        /// <summary>
        /// Whether a log file holds any error, tool error or tool exception message.
        /// </summary>
        public static bool ContainsErrors(String filepath)
        {
            return (LogFile.ContainsErrors(filepath));
        }

        /// <summary>
        /// Writes the messages of every readable input log into one universal log file.
        /// </summary>
        public static void MergeLogs(String outputFilename, IEnumerable<String> inputFilenames)
        {
            LogFile merged = new LogFile();
            foreach (String inputFilename in inputFilenames)
            {
                if (!File.Exists(inputFilename))
                    continue;
                try
                {
                    merged.Messages.AddRange(LogFile.Load(inputFilename).Messages);
                }
                catch (XmlException)
                {
                    // An unreadable log is left out of the merge.
                }
            }

            String directory = Path.GetDirectoryName(Path.GetFullPath(outputFilename));
            Directory.CreateDirectory(directory);
            using (FileStream stream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                merged.Save(stream, LogFileFormat.Xml);
            }
        }

        /// <summary>
        /// Reads the messages of a universal log document.
        /// </summary>
        public static IEnumerable<UniversalLogFileBufferedMessage> GetMessageList(XDocument document)
        {
            List<UniversalLogFileBufferedMessage> messages = new List<UniversalLogFileBufferedMessage>();
            if (document == null || document.Root == null)
                return (messages);

            foreach (XElement contextElem in document.Root.Elements(XmlContextElem))
            {
                String context = (String)contextElem.Attribute(XmlNameAttr);
                foreach (XElement messageElem in contextElem.Elements())
                {
                    DateTime timestamp = DateTime.MinValue;
                    Int64 ticks;
                    if (Int64.TryParse((String)messageElem.Attribute(XmlTimestampTicksAttr), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
                        timestamp = new DateTime(ticks);
                    else if (messageElem.Attribute(XmlTimestampAttr) != null)
                        DateTime.TryParse((String)messageElem.Attribute(XmlTimestampAttr), CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp);

                    messages.Add(new UniversalLogFileBufferedMessage(
                        LogLevelUtils.GetLogLevelFromXmlElementName(messageElem.Name.LocalName),
                        context, messageElem.Value, messageElem.Value, timestamp));
                }
            }
            return (messages);
        }

        /// <summary>
        /// Adds messages to a universal log document (a new one when null or not a universal
        /// log), under the context element of their context name.
        /// </summary>
        public static XDocument TransformToXDocument(IEnumerable<UniversalLogFileBufferedMessage> messages, XDocument document)
        {
            if (document == null || document.Root == null || document.Root.Name != XmlRootElem)
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", null),
                    new XElement(XmlRootElem,
                        new XAttribute(XmlVersionAttr, "1.0"),
                        new XAttribute(XmlNameAttr, Environment.UserName),
                        new XAttribute(XmlMachineAttr, Environment.MachineName)));
            }

            foreach (UniversalLogFileBufferedMessage message in messages)
            {
                String context = message.Context ?? DefaultContext;
                XElement contextElem = document.Root.Elements(XmlContextElem)
                    .FirstOrDefault(item => (String)item.Attribute(XmlNameAttr) == context);
                if (contextElem == null)
                {
                    contextElem = new XElement(XmlContextElem, new XAttribute(XmlNameAttr, context));
                    document.Root.Add(contextElem);
                }

                String text = message.Message ?? String.Empty;
                if (!String.IsNullOrEmpty(message.FormattedMessage) && message.FormattedMessage != text)
                    text = String.IsNullOrEmpty(text) ? message.FormattedMessage : text + Environment.NewLine + message.FormattedMessage;

                contextElem.Add(new XElement(LogLevelUtils.GetXmlElementName(message.Level),
                    new XAttribute(XmlTimestampAttr, message.Timestamp.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute(XmlTimestampTicksAttr, message.Timestamp.Ticks.ToString(CultureInfo.InvariantCulture)),
                    new String(text.Select(ch => XmlConvert.IsXmlChar(ch) ? ch : '\u00D7').ToArray())));
            }
            return (document);
        }
        #endregion // Static Methods

        #region Protected Methods
        /// <summary>
        /// Buffers the message, raises <see cref="MessageLogged"/> and writes the file when the
        /// flush mode asks for the message's level.
        /// </summary>
        protected override void ProcessMessageCore(LogMessageEventArgs args)
        {
            lock (m_bufferedMessages)
            {
                m_bufferedMessages.Add(new UniversalLogFileBufferedMessage(args.Level, args.Context,
                    args.Message, args.PreformattedMessage, args.Timestamp));
            }

            UniversalLogMsgEventHandler handler = this.MessageLogged;
            if (handler != null)
            {
                handler(this, new UniversalLogMsgEventArgs(LogLevelUtils.GetXmlElementName(args.Level),
                    args.Context ?? DefaultContext, args.Message, String.Empty, args.Timestamp));
            }

            if (this.FlushMode.HasFlag(FlushModeOf(args.Level)))
                this.Flush();
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// The flush mode flag of a level.
        /// </summary>
        private static FlushMode FlushModeOf(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.ToolException:
                case LogLevel.ToolError:
                case LogLevel.Error:
                    return (FlushMode.Error);
                case LogLevel.Warning:
                    return (FlushMode.Warning);
                case LogLevel.Info:
                    return (FlushMode.Info);
                case LogLevel.Debug:
                    return (FlushMode.Debug);
                default:
                    return (FlushMode.Profile);
            }
        }

        /// <summary>
        /// Messages in the file followed by those still buffered.
        /// </summary>
        private IEnumerable<UniversalLogFileBufferedMessage> ReadMessages()
        {
            List<UniversalLogFileBufferedMessage> messages = new List<UniversalLogFileBufferedMessage>();
            lock (m_flushLock)
            {
                if (File.Exists(this.Filename) && new FileInfo(this.Filename).Length > 0)
                    messages.AddRange(GetMessageList(XDocument.Load(this.Filename)));
            }
            lock (m_bufferedMessages)
            {
                messages.AddRange(m_bufferedMessages);
            }
            return (messages);
        }

        /// <summary>
        /// Adds the buffered messages to the file (to a new, empty document when create is set).
        /// </summary>
        private void Write(bool create)
        {
            lock (m_flushLock)
            {
                UniversalLogFileBufferedMessage[] messages;
                lock (m_bufferedMessages)
                {
                    messages = m_bufferedMessages.ToArray();
                    m_bufferedMessages.Clear();
                }
                if (!create && messages.Length == 0 && File.Exists(this.Filename))
                    return;

                XDocument document = null;
                if (!create && File.Exists(this.Filename) && new FileInfo(this.Filename).Length > 0)
                    document = XDocument.Load(this.Filename);

                document = TransformToXDocument(messages, document);
                Directory.CreateDirectory(Path.GetDirectoryName(this.Filename));
                using (FileStream stream = new FileStream(this.Filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    document.Save(stream);
                }
            }
        }
        #endregion // Private Methods
    } // UniversalLogFile
#pragma warning restore 612, 618
} // LORVIVIO.Base.Logging.Universal namespace
