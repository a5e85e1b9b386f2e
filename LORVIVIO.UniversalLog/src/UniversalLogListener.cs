/*
 * Reads universal log XML files into one DataTable and keeps it current. A listener built from a
 * UniversalLogFile reads that file once, then appends a row for each message the file reports and
 * raises ListenerUpdated. One built from a list of names reads each file once. One built from a
 * directory and pattern reads every match, then either polls the files on a DispatcherTimer or
 * re-reads them on FileSystemWatcher changes. All file reads go through DeserialiseUniversalLog,
 * whose per-file, per-context timestamps let a re-read add only newer messages. SendEmail writes
 * the merged table back out as ulog XML and mails it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.UniversalLog
{
    /// <summary>
    /// Handler for ListenerUpdated; the DataRow is the row just added to Logs.
    /// </summary>
    public delegate void UniversalLogListenerEventHandler(object sender, DataRow e);

    public class UniversalLogListener
    {
        #region Events

        /// <summary>
        /// Raised only from MessageLogged, once for each message a watched UniversalLogFile
        /// reports; rows added by reading or re-reading files raise nothing.
        /// </summary>
        public event UniversalLogListenerEventHandler ListenerUpdated;

        #endregion // Events

        #region Properties
        
        /// <summary>
        /// Set only by the directory-based constructor; null for listeners built from a
        /// UniversalLogFile or from a list of file names.
        /// </summary>
        public string WatchedDirectory
        {
            get { return m_watchedDirectory; }
            private set { m_watchedDirectory = value; }
        }

        /// <summary>
        /// Pattern given to Directory.GetFiles and FileSystemWatcher.Filter; the single-file
        /// constructors pass the bare file name, so it matches that file.
        /// </summary>
        public string WatchedFilePattern
        {
            get { return m_watchedFilePattern; }
            private set { m_watchedFilePattern = value; }
        }

        /// <summary>
        /// Rows read so far from every file, plus rows added by MessageLogged; the Filename column
        /// is how a file's rows are found and removed when it looks rewritten or holds no messages.
        /// </summary>
        public DataTable Logs
        {
            get { return m_logs; }
            private set { m_logs = value; }
        }

        /// <summary>
        /// Set to true by the first parse failure and never cleared.
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// Rows the nested error log adds when parsing fails, with the same six columns as Logs.
        /// </summary>
        public DataTable LoggedErrors
        {
            get { return errors.Logs; }
        }

        #endregion // Properties

        #region Member Data

        /// <summary>
        /// Created only by the directory-based constructor, and enabled only when real-time
        /// updating was asked for.
        /// </summary>
        private FileSystemWatcher m_fileWatcher;
        
        private string m_watchedDirectory;

        private string m_watchedFilePattern;

        private DataTable m_logs;
        
        /// <summary>
        /// Started only when a refresh interval is given; a DispatcherTimer raises Tick on the
        /// dispatcher of the thread that created it.
        /// </summary>
        private DispatcherTimer m_timer;

        /// <summary>
        /// Checked again in OnFileUpdated before any re-read.
        /// </summary>
        private bool m_useRealTimeUpdating;

        /// <summary>
        /// Maps a file path to the LastWriteTime recorded when it was last read; OnTimerTick polls
        /// only the paths held here.
        /// </summary>
        private Dictionary<String, DateTime> m_watchedFiles;

        /// <summary>
        /// Lock shared by OnFileUpdated, which FileSystemWatcher raises on a thread-pool thread,
        /// and the timer path of UpdateFile, so watcher and timer re-reads don't run at the same
        /// time.
        /// </summary>
        private Object m_syncObject;

        /// <summary>
        /// Per file and per context name, the newest message timestamp taken so far; a read adds
        /// only messages later than this.
        /// </summary>
        private Dictionary<String, Dictionary<String, DateTime>> m_lastTimeStamp;

        /// <summary>
        /// Per file and per context name, the timestamp of the file's first message at the last
        /// read; a later first timestamp marks the file as rewritten.
        /// </summary>
        private Dictionary<String, Dictionary<String, DateTime>> m_firstTimeStamp;

        private XPathExpression contexts = XPathExpression.Compile("/ulog/context");

        /// <summary>
        /// Collects parse errors; its filename is set to the failing file before each error is
        /// logged.
        /// </summary>
        private DataTableLog errors;

        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logFile"></param>
        public UniversalLogListener(UniversalLogFile logFile)
        {
            // Setup the data table we'll use to store our logs in.
            this.m_logs = new DataTable();
            this.m_watchedFiles = new Dictionary<string, DateTime>();
            this.m_lastTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_firstTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_syncObject = new Object();
            // Column order matters: rows are added positionally as Filename, Context, Type,
            // Timestamp, Message, ObjectContext, both here and in DeserialiseUniversalLog and
            // DataTableLog.
            this.m_logs.Columns.Add("Filename", typeof(String));
            this.m_logs.Columns.Add("Context", typeof(String));
            this.m_logs.Columns.Add("Type", typeof(String));
            this.m_logs.Columns.Add("Timestamp", typeof(DateTime));
            this.m_logs.Columns.Add("Message", typeof(String));
            this.m_logs.Columns.Add("ObjectContext", typeof(String));

            // Starts with an empty file name; DeserialiseUniversalLog sets the real one before
            // each error.
            errors = new DataTableLog(String.Empty);

            logFile.Flush();
            // Null means an empty file. Logs has no primary key, so Merge appends the parsed rows.
            DataTable logs = DeserialiseUniversalLog(logFile.Filename);
            if (logs != null)
                this.m_logs.Merge(logs);
            // Subscribed after the initial read. From then on, each logged message is appended
            // directly by MessageLogged rather than found by re-reading the file, and no timer or
            // watcher is set up.
            logFile.MessageLogged += MessageLogged;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filenames"></param>
        public UniversalLogListener(IEnumerable<String> filenames)
        {
            // Setup the data table we'll use to store our logs in.
            this.m_logs = new DataTable();
            this.m_watchedFiles = new Dictionary<string, DateTime>();
            this.m_lastTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_firstTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_syncObject = new Object();
            this.m_logs.Columns.Add("Filename", typeof(String));
            this.m_logs.Columns.Add("Context", typeof(String));
            this.m_logs.Columns.Add("Type", typeof(String));
            this.m_logs.Columns.Add("Timestamp", typeof(DateTime));
            this.m_logs.Columns.Add("Message", typeof(String));
            this.m_logs.Columns.Add("ObjectContext", typeof(String));

            errors = new DataTableLog(String.Empty);

            // Each file is read once and nothing watches it afterwards; no try surrounds this
            // loop, so a file that can't be opened throws out of the constructor.
            foreach (String filename in filenames)
            {
                DataTable logs = DeserialiseUniversalLog(filename);
                if (logs != null)
                    this.m_logs.Merge(logs);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        public UniversalLogListener(String filename, TimeSpan refreshTimeElapse) :
            this(Path.GetDirectoryName(filename), 
                Path.GetFileName(filename), 
                false,
                refreshTimeElapse)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        public UniversalLogListener(String filename, bool supportUpdating = true) :
            this(Path.GetDirectoryName(filename), 
                Path.GetFileName(filename), 
                supportUpdating,
                null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePattern"></param>
        public UniversalLogListener(String directory, String filePattern, bool supportUpdating = true) :
            this(directory, filePattern, supportUpdating, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePattern"></param>
        /// <param name="refreshTimeElapse"></param>
        public UniversalLogListener(String directory, String filePattern, TimeSpan refreshTimeElapse) :
            this(directory, filePattern, false, refreshTimeElapse)
        {
        }

        /// <summary>
        /// Private full constructor.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePattern"></param>
        /// <param name="useRealTimeUpdating"></param>
        private UniversalLogListener(String directory, String filePattern, bool useRealTimeUpdating, TimeSpan? refreshTimeElapse)
        {
            // Setup the data table we'll use to store our logs in.
            this.m_logs = new DataTable();

            this.m_watchedDirectory = directory;
            this.m_watchedFilePattern = filePattern;
            // Both the timer and the watcher are created here either way, but each is started
            // below only when asked for.
            this.m_timer = new DispatcherTimer();
            this.m_fileWatcher = new FileSystemWatcher();
            this.m_watchedFiles = new Dictionary<string, DateTime>();
            this.m_lastTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_firstTimeStamp = new Dictionary<string, Dictionary<string, DateTime>>();
            this.m_syncObject = new Object();
            this.m_useRealTimeUpdating = useRealTimeUpdating;

            errors = new DataTableLog(String.Empty);

            // A missing directory leaves the listener empty, with no timer or watcher running.
            if (!Directory.Exists(directory))
            {
                return;
            }

            try
            {
                // Any exception ends this loop silently, so files after a failing one are neither
                // loaded nor recorded for polling.
                String[] filenames = Directory.GetFiles(directory, filePattern);
                foreach (String filename in filenames)
                {
                    DataTable logs = DeserialiseUniversalLog(filename);
                    // Logs was created here without columns; the first Merge adds the parsed
                    // table's six columns, since DataTable.Merge adds missing schema by default.
                    if (logs != null)
                        this.m_logs.Merge(logs);
                    // This is the baseline for OnTimerTick: a later LastWriteTime than the one
                    // stored here triggers a re-read.
                    m_watchedFiles[filename] = new FileInfo(filename).LastWriteTime;
                }
            }
            catch (Exception)
            {
            }

            // A refresh interval re-reads the files written since the last read on each tick;
            // real-time updating re-reads a file whenever the watcher sees it change.
            if (refreshTimeElapse.HasValue)
            {
                // The public constructors that take an interval pass false for real-time updating,
                // so only one of the two mechanisms runs.
                this.m_timer.Interval = refreshTimeElapse.Value;
                this.m_timer.Tick += OnTimerTick;
                this.m_timer.Start();
            }
            if (useRealTimeUpdating)
            {
                // Changed events arrive on a thread-pool thread, hence the lock in OnFileUpdated.
                this.m_fileWatcher.Path = directory;
                this.m_fileWatcher.Filter = filePattern;
                this.m_fileWatcher.Changed += OnFileUpdated;
                this.m_fileWatcher.EnableRaisingEvents = true;
            }
        }

        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Writes Logs to a fixed file in the temp folder, overwriting any earlier report, and
        /// mails it as the only attachment. Nothing is sent when serialising fails, and any
        /// exception from sending is swallowed here.
        /// </summary>
        public void SendEmail(String[] receivers)
        {
            List<String> attachments = new List<String>();
            String bodyString = "See attachment\n\n\n";
            String subjectString = "Universal Log Report from " + Environment.UserName;
            String convertedFilePath = Path.Combine(Path.GetTempPath(), "WorkbenchULogReport.ulog");
            if (Serialise(convertedFilePath))
            {
                attachments.Add(convertedFilePath);
                try
                {
                    LORVIVIO.UniversalLog.Util.Email.SendEmail(receivers, subjectString, bodyString, attachments.ToArray());
                }
                catch
                {
                    // Safely ignore the exception. It should have been reported by the emails
                    // function anyway
                }
            }
        }

        #endregion // Controller Methods

        #region File Methods

        /// <summary>
        /// Re-reads a changed file while holding m_syncObject. The file is opened with ReadWrite
        /// sharing so a writer that holds it open doesn't block the read. An empty file is skipped,
        /// and any failure is ignored until the next change event.
        /// </summary>
        private void OnFileUpdated(object sender, FileSystemEventArgs e)
        {
            lock (m_syncObject)
            {
                try
                {
                    using (FileStream stream = File.Open(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (stream.Length == 0)
                        {
                            return;
                        }

                        if (m_useRealTimeUpdating)
                        {
                            // The open stream is handed on, so the file is parsed without being
                            // opened a second time.
                            UpdateFile(e.FullPath, stream);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Polls each recorded file's LastWriteTime; for example, a file recorded at 10:00:00 and
        /// now showing 10:00:05 is collected for a re-read.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            Dictionary<String, DateTime> updatedFiles = new Dictionary<String, DateTime>();
            foreach (KeyValuePair<String, DateTime> kvp in m_watchedFiles)
            {
                FileInfo info = new FileInfo(kvp.Key);
                if (kvp.Value < info.LastWriteTime)
                {
                    updatedFiles.Add(kvp.Key, info.LastWriteTime);
                }
            }

            if (updatedFiles.Count > 0)
            {
                // Changed names are collected first because UpdateFile writes to m_watchedFiles,
                // which can't be modified while the loop above enumerates it.
                UpdateFile(updatedFiles.Keys);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filenames"></param>
        private void UpdateFile(IEnumerable<String> filenames)
        {
            // Takes the same lock as OnFileUpdated so timer and watcher re-reads don't interleave.
            lock (m_syncObject)
            {
                // Distinct keeps a repeated name from being parsed twice in one pass.
                foreach (String filename in filenames.Distinct())
                {
                    // A failure on one file is ignored and the rest are still read; that file
                    // keeps its old LastWriteTime, so the next tick tries it again.
                    try
                    {
                        DataTable logs = DeserialiseUniversalLog(filename);
                        if (logs == null)
                        {
                            continue;
                        }

                        this.m_logs.Merge(logs);

                        FileInfo info = new FileInfo(filename);
                        m_watchedFiles[filename] = info.LastWriteTime;
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion // File Methods

        #region Private LogXml Methods
        /// <summary>
        /// Stream-based counterpart used by OnFileUpdated; it takes no lock itself and relies on
        /// its caller holding m_syncObject.
        /// </summary>
        private void UpdateFile(String filename, Stream stream)
        {
            try
            {
                DataTable logs = DeserialiseUniversalLog(filename, stream);
                if (logs == null)
                {
                    return;
                }

                this.m_logs.Merge(logs);

                FileInfo info = new FileInfo(filename);
                m_watchedFiles[filename] = info.LastWriteTime;
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private DataTable DeserialiseUniversalLog(String filename)
        {
            // Opened with ReadWrite sharing so files still being written can be read; the stream
            // is disposed once the overload below has parsed it.
            using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream.Length == 0)
                {
                    // Null means the file is empty; callers skip a null result.
                    return null;
                }
                return DeserialiseUniversalLog(filename, stream);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        private DataTable DeserialiseUniversalLog(String filename, Stream stream)
        {
            // Parses one ulog stream and returns only the messages no earlier read of the same
            // file has taken. It updates the per-context timestamps, and it removes the file's old
            // rows from Logs when the file looks rewritten or holds no messages. The per-file maps
            // are created on a file's first read.
            if (!m_lastTimeStamp.ContainsKey(filename))
            {
                m_lastTimeStamp.Add(filename, new Dictionary<String, DateTime>());
            }

            if (!m_firstTimeStamp.ContainsKey(filename))
            {
                m_firstTimeStamp.Add(filename, new Dictionary<String, DateTime>());
            }

            String context = String.Empty;

            // Named after the file without its extension; each row carries the full path in
            // Filename.
            DataTable logs = new DataTable(Path.GetFileNameWithoutExtension(filename));
            logs.Columns.Add("Filename", typeof(String));
            logs.Columns.Add("Context", typeof(String));
            logs.Columns.Add("Type", typeof(String));
            logs.Columns.Add("Timestamp", typeof(DateTime));
            logs.Columns.Add("Message", typeof(String));
            logs.Columns.Add("ObjectContext", typeof(String));

            // Gets a row for every message element read, new or not; only its row count is used,
            // to detect a file with no messages at all.
            DataTable diffLogs = new DataTable(Path.GetFileNameWithoutExtension(filename));
            diffLogs.Columns.Add("Filename", typeof(String));
            diffLogs.Columns.Add("Context", typeof(String));
            diffLogs.Columns.Add("Type", typeof(String));
            diffLogs.Columns.Add("Timestamp", typeof(DateTime));
            diffLogs.Columns.Add("Message", typeof(String));
            diffLogs.Columns.Add("ObjectContext", typeof(String));

            // A missing file also returns null, which callers skip.
            if (!File.Exists(filename))
                return null;

            // Covers only the first message element of the whole read, in whichever context holds
            // it, and is then cleared; later contexts don't repeat the rewrite check.
            bool first = true;
            using (XmlReader reader = XmlReader.Create(stream))
            {
                try
                {
                    // Moves to the root and steps inside it; the loop ends at the first node that
                    // isn't an element, normally the closing ulog tag.
                    reader.MoveToContent();

                    // read the root element (i.e. <ulog>)
                    reader.ReadStartElement();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        if (reader.Name == "context")
                        {
                            // A context with no name attribute gives null, and the dictionary
                            // lookups below throw on a null key, which ends the parse through the
                            // catch.
                            context = reader.GetAttribute("name");
                            // Unseen contexts start at default(DateTime), so every timestamped
                            // message in them counts as new.
                            if (!m_lastTimeStamp[filename].ContainsKey(context))
                            {
                                m_lastTimeStamp[filename].Add(context, default(DateTime));
                            }

                            if (!m_firstTimeStamp[filename].ContainsKey(context))
                            {
                                m_firstTimeStamp[filename].Add(context, default(DateTime));
                            }

                            // Must be read before ReadStartElement moves past the element; an
                            // empty context has no end tag to consume.
                            bool isEmpty = reader.IsEmptyElement;
                            reader.ReadStartElement();
                            DateTime latest = default(DateTime);

                            // then read the messages of this context
                            if (!isEmpty)
                            {
                                // Text placed directly inside the context before its first message
                                // is read and discarded.
                                if (reader.NodeType == XmlNodeType.Text)
                                    reader.ReadString();

                                while (reader.MoveToContent() == XmlNodeType.Element)
                                {
                                    // Read in the timestamp, object context and message detail
                                    String timestampString = reader.GetAttribute("timestamp");
                                    // A message without a timestamp keeps default(DateTime), which
                                    // is never later than a stored timestamp, so it is never added
                                    // to Logs; it still counts in diffLogs.
                                    DateTime timestamp = default(DateTime);
                                    if (!String.IsNullOrWhiteSpace(timestampString))
                                    {
                                        timestamp = DateTime.Parse(timestampString); 
                                    }

                                    String objectContext = reader.GetAttribute("context") ?? String.Empty;

                                    String message = String.Empty;

                                    String messageType = reader.Name;

                                    if (first)
                                    {
                                        // Rewrite check: the first read stores the first
                                        // timestamp, say 09:00. If a later read's first message is
                                        // at 09:30, then 09:30 > 09:00, so only this context's
                                        // last timestamp is reset and all of the file's rows leave
                                        // Logs, letting every message be taken again. An unchanged
                                        // 09:00 isn't later, so nothing is dropped.
                                        if (timestamp > this.m_firstTimeStamp[filename][context])
                                        {
                                            this.m_lastTimeStamp[filename][context] = default(DateTime);
                                            var rowsToRemove = Logs.AsEnumerable().Where(r => String.Compare(r["Filename"] as String, filename) == 0);
                                            // Copied to a list first because removing rows while
                                            // enumerating the table would invalidate the
                                            // enumeration.
                                            List<DataRow> rows = rowsToRemove.ToList();
                                            foreach (DataRow row in rows)
                                            {
                                                Logs.Rows.Remove(row);
                                            }
                                        }

                                        this.m_firstTimeStamp[filename][context] = timestamp;
                                        first = false;
                                    }

                                    // Only store the distinct messages
                                    if (timestamp > this.m_lastTimeStamp[filename][context])
                                    {
                                        // Both branches consume the whole message element, so the
                                        // loop resumes at the next message or at the context's end
                                        // tag.
                                        bool messageEmpty = reader.IsEmptyElement;
                                        reader.ReadStartElement();
                                        if (!messageEmpty)
                                        {
                                            // Try and read the message detail
                                            if (reader.NodeType == XmlNodeType.Text)
                                            {
                                                // Only a text node directly after the start tag is
                                                // read, and newlines become CRLF; for example,
                                                // "a\nb" is stored as "a\r\nb".
                                                message = reader.ReadString();
                                                message = message.Replace("\n", "\r\n");
                                            }
                                            reader.ReadEndElement();
                                        }

                                        // With the last timestamp at 10:05, a message at 10:06 is
                                        // added here, while ones at 10:05 or 10:04 go to the else
                                        // branch. A message added later with the same timestamp as
                                        // the newest one already taken is skipped.
                                        logs.Rows.Add(new object[] { filename, context, messageType, timestamp, message, objectContext });
                                        diffLogs.Rows.Add(new object[] { filename, context, messageType, timestamp, message, objectContext });
                                        // latest tracks the newest timestamp taken in this context
                                        // during this read; it raises the stored last timestamp
                                        // only once the context is finished.
                                        latest = (timestamp > latest) ? timestamp : latest;
                                    }
                                    else
                                    {
                                        // Already-read messages count towards diffLogs, but their
                                        // text is skipped, so the row's Message stays empty.
                                        diffLogs.Rows.Add(new object[] { filename, context, messageType, timestamp, message, objectContext });

                                        bool messageEmpty = reader.IsEmptyElement;
                                        reader.ReadStartElement();
                                        if (!messageEmpty)
                                        {
                                            // Try and read the message detail
                                            if (reader.NodeType == XmlNodeType.Text)
                                            {
                                                reader.ReadString();
                                            }
                                            reader.ReadEndElement();
                                        }
                                    }
                                }
                                // Consumes the context's end tag.
                                reader.ReadEndElement();
                            }
                            // Messages up to the newest one read are not taken again on the next read.
                            if (latest > this.m_lastTimeStamp[filename][context])
                                this.m_lastTimeStamp[filename][context] = latest;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parsing stops at the first error, yet rows collected before it are still
                    // returned and merged.
                    HasErrors = true;
                    // Set first so the error row names this file.
                    errors.filename = filename;
                    LogXmlInfo.Error(errors, reader, e.Message);
                }
            }

            // If there is no difference in the file then we remove the rows from the logs data table
            if (diffLogs.Rows.Count == 0)
            {
                // A read that found no message elements removes all of the file's rows from Logs,
                // and the returned table is empty too, so nothing is merged back; a parse error
                // before the first message also ends up here.
                var rowsToRemove = Logs.AsEnumerable().Where(r => String.Compare(r["Filename"] as String, filename) == 0);
                List<DataRow> rows = rowsToRemove.ToList();
                foreach(DataRow row in rows)
                {
                    Logs.Rows.Remove(row);
                }
            }

            return logs;
        }

        /// <summary>
        /// Helper method to write out all loaded universal log files
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        private bool Serialise(String output)
        {
            // Returns false on any exception, for example a Type value that isn't a valid XML
            // element name, and SendEmail then sends nothing.
            try
            {
                // Create the xml document
                IEnumerable<String> contexts = Logs.AsEnumerable().Select(r => r["Context"] as String).Distinct();

                XmlDocument doc = new XmlDocument();

                XmlDeclaration xdec = doc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
                doc.AppendChild(xdec);

                XmlElement uLog = doc.CreateElement("ulog");
                doc.AppendChild(uLog);

                XmlAttribute version = doc.CreateAttribute("version");
                version.Value = "1.0";
                uLog.Attributes.Append(version);

                XmlAttribute user = doc.CreateAttribute("user");
                user.Value = Environment.UserName;
                uLog.Attributes.Append(user);

                XmlAttribute machine = doc.CreateAttribute("machine");
                machine.Value = Environment.MachineName;
                uLog.Attributes.Append(machine);

                // Writes one context element per distinct Context value, each holding that
                // context's rows from whichever files they came; the Filename column isn't
                // written.
                foreach (String context in contexts)
                {
                    XmlElement contextElem = doc.CreateElement("context");
                    XmlAttribute attr = doc.CreateAttribute("name");
                    attr.Value = context;
                    contextElem.Attributes.Append(attr);

                    var relativeLogs = Logs.AsEnumerable().Where(r => context == r["Context"] as String);
                    foreach (DataRow entry in relativeLogs)
                    {
                        // The row's Type becomes the element name, mirroring how
                        // DeserialiseUniversalLog reads the element name into Type.
                        XmlElement eElem = doc.CreateElement(entry["Type"].ToString());
                        // The context attribute is written only for a non-blank ObjectContext;
                        // reading treats a missing attribute as empty, so blank values round-trip.
                        if (!String.IsNullOrWhiteSpace(entry["ObjectContext"].ToString()))
                        {
                            XmlAttribute context_attr = doc.CreateAttribute("context");
                            context_attr.Value = entry["ObjectContext"].ToString();
                            eElem.Attributes.Append(context_attr);
                        }

                        XmlAttribute timeAttr = doc.CreateAttribute("timestamp");
                        // Written with the DateTime's current-culture ToString, which
                        // DateTime.Parse reads back under the same culture.
                        timeAttr.Value = entry["Timestamp"].ToString();
                        eElem.Attributes.Append(timeAttr);

                        XmlText text = doc.CreateTextNode(entry["Message"].ToString());
                        eElem.AppendChild(text);

                        contextElem.AppendChild(eElem);
                    }

                    uLog.AppendChild(contextElem);
                }

                // FileMode.Create truncates an existing file at this path.
                using (FileStream ostream = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    doc.Save(ostream);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion // Private LogXml Methods

        #region Private Log Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageLogged(object sender, UniversalLogMsgEventArgs e)
        {
            // The sender must be the UniversalLogFile this listener subscribed to; the cast throws
            // otherwise.
            UniversalLogFile universalLog = (UniversalLogFile)sender;
            // Appended directly, without the per-context timestamp filtering that file reads
            // apply.
            DataRow newRow = m_logs.Rows.Add(new object[] { universalLog.Filename, e.Context, e.ULogMessage.MsgType,
                                    e.ULogMessage.Timestamp, e.ULogMessage.Msg, e.ULogMessage.ObjectContext });

            // Handlers receive the new row; with no subscribers the row is still added.
            if (ListenerUpdated != null)
            {
                ListenerUpdated(this, newRow);
            }
        }
        #endregion // Private Log Methods

        #region Private Nested Classes
        /// <summary>
        /// Private nested class for the data table log.
        /// </summary>
        private class DataTableLog : Log
        {
            #region Properties
            #region Member Data
            private DataTable m_logs;
            #endregion // Member Data

            public DataTable Logs
            {
                get { return m_logs; }
                private set { m_logs = value; }
            }
            #endregion // Properties

            #region Member Data
            /// <summary>
            /// Name of the file being parsed, set by DeserialiseUniversalLog before each error so
            /// Log can name it.
            /// </summary>
            internal string filename;
            #endregion // Member Data

            #region Constructor(s)
            /// <summary>
            /// Constructor; sets up the error table.
            /// </summary>
            /// <param name="filename"></param>
            public DataTableLog(String filename)
            {
                this.filename = filename;
                // Same six columns as Logs, so error rows can be shown like log rows.
                this.m_logs = new DataTable();
                this.m_logs.Columns.Add("Filename", typeof(String));
                this.m_logs.Columns.Add("Context", typeof(String));
                this.m_logs.Columns.Add("Type", typeof(String));
                this.m_logs.Columns.Add("Timestamp", typeof(DateTime));
                this.m_logs.Columns.Add("Message", typeof(String));
                this.m_logs.Columns.Add("ObjectContext", typeof(String));
                // Each LogError raised on this log adds a row through Log.
                LogError += Log;
            }
            #endregion // Constructor(s)

            #region Private Log Methods
            /// <summary>
            /// 
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void Log(object sender, LogMessageEventArgs e)
            {
                // Error rows take the current time rather than a time from the file, and a context
                // built from the failing file's name, e.g. "File Parsing Error: a.ulog"; their
                // Type is "error" and ObjectContext is empty.
                DateTime timestamp = DateTime.Now;
                String context = "File Parsing Error: " + Path.GetFileName(filename);
                m_logs.Rows.Add(new Object[] { filename, context, "error", timestamp, e.Message, String.Empty });
            }
            #endregion // Private Log Methods
        }
        #endregion // Private Nested Classes
    }
}
