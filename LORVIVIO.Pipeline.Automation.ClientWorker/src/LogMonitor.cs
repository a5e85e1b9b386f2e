using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Tails the game's log file while the game runs and keeps what it reports: error, fatal and
    /// crash messages (a crash's following indented lines are its stack trace), the core dump the
    /// game writes after a crash, and whether a configured success or failure message was seen.
    /// </summary>
    internal class LogMonitor : IDisposable
    {
        #region Constants
        private static readonly Regex FATAL = new Regex(@"\bfatal\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CRASH = new Regex(@"\*\*\*\s*(exception|crash)|unhandled exception|exception caught", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ERROR = new Regex(@"\berror\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CORE_DUMP_START = new Regex(@"(starting|writing)\s+(core\s+)?dump", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CORE_DUMP_DONE = new Regex(@"(core\s+)?dump\s+(written|saved)\s+to\s+(?<path>.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CORE_DUMP_FAILED = new Regex(@"(core\s+)?dump\s+failed", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The log file watched.
        /// </summary>
        public String LogFilePath { get; private set; }

        /// <summary>
        /// Error, fatal and crash messages seen so far, oldest first.
        /// </summary>
        public List<LogMessage> Messages { get; private set; }

        /// <summary>
        /// True when a success message was seen, false when a failure message was; null until then.
        /// </summary>
        public bool? HasSucceeded { get; private set; }

        /// <summary>
        /// Whether the log file has not appeared yet.
        /// </summary>
        public bool IsWaitingForFile
        {
            get { return (null == m_Stream); }
        }

        public bool HasFatalMessage { get; private set; }

        public bool HasCrash { get; private set; }

        public bool CoreDumpAttempted { get; private set; }

        public bool CoreDumpSuceeded { get; private set; }

        public bool CoreDumpFailed { get; private set; }

        /// <summary>
        /// The core dump file the game named (null until the dump is written).
        /// </summary>
        public String CoreDumpPath { get; private set; }

        /// <summary>
        /// When the log last grew (when the monitor was made, before that).
        /// </summary>
        public DateTime FileChangeLastObserved { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public LogMonitor(String logFilePath)
        {
            this.LogFilePath = logFilePath;
            this.Messages = new List<LogMessage>();
            this.FileChangeLastObserved = DateTime.Now;
            m_SuccessMessages = new List<String>();
            m_FailureMessages = new List<String>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        public void SetSuccessMessages(IEnumerable<String> messages)
        {
            m_SuccessMessages = (messages ?? Enumerable.Empty<String>()).ToList();
        }

        public void SetFailureMessages(IEnumerable<String> messages)
        {
            m_FailureMessages = (messages ?? Enumerable.Empty<String>()).ToList();
        }

        /// <summary>
        /// Read the complete lines the game has added since the last tick.
        /// </summary>
        public void Tick()
        {
            Read(false);
        }

        /// <summary>
        /// Read what is left of the log (a last line without its line end too) and stop watching.
        /// </summary>
        public void EndReadFile()
        {
            Read(true);
            Close();
        }

        public void Dispose()
        {
            Close();
        }
        #endregion // Public Methods

        #region Private Methods
        private void Read(bool toEnd)
        {
            if (m_Closed)
                return;
            if (null == m_Stream)
            {
                if (!File.Exists(this.LogFilePath))
                    return;
                m_Stream = new FileStream(this.LogFilePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                m_Reader = new StreamReader(m_Stream, Encoding.UTF8);
                this.FileChangeLastObserved = DateTime.Now;
            }

            String text = m_Reader.ReadToEnd();
            if (text.Length > 0)
                this.FileChangeLastObserved = DateTime.Now;
            m_Pending.Append(text);

            String pending = m_Pending.ToString();
            int end = pending.LastIndexOf('\n');
            String complete = toEnd ? pending : (end < 0 ? String.Empty : pending.Substring(0, end + 1));
            m_Pending.Remove(0, complete.Length);
            foreach (String line in complete.Split('\n'))
                ProcessLine(line.TrimEnd('\r'));
        }

        private void ProcessLine(String line)
        {
            if (String.IsNullOrWhiteSpace(line))
            {
                m_StackOf = null;
                return;
            }
            if (null != m_StackOf && Char.IsWhiteSpace(line[0]))
            {
                m_StackOf.StackTrace.Add(line);
                return;
            }
            m_StackOf = null;

            if (m_SuccessMessages.Any(m => line.Contains(m)))
                this.HasSucceeded = true;
            else if (m_FailureMessages.Any(m => line.Contains(m)))
                this.HasSucceeded = false;

            Match dumpDone = CORE_DUMP_DONE.Match(line);
            if (dumpDone.Success)
            {
                this.CoreDumpAttempted = this.CoreDumpSuceeded = true;
                this.CoreDumpPath = dumpDone.Groups["path"].Value;
            }
            else if (CORE_DUMP_FAILED.IsMatch(line))
            {
                this.CoreDumpAttempted = this.CoreDumpFailed = true;
            }
            else if (CORE_DUMP_START.IsMatch(line))
            {
                this.CoreDumpAttempted = true;
            }
            else if (CRASH.IsMatch(line))
            {
                this.HasCrash = true;
                m_StackOf = AddMessage(line, "Crash");
            }
            else if (FATAL.IsMatch(line))
            {
                this.HasFatalMessage = true;
                m_StackOf = AddMessage(line, "Fatal");
            }
            else if (ERROR.IsMatch(line))
            {
                AddMessage(line, "Error");
            }
        }

        private LogMessage AddMessage(String line, String severity)
        {
            LogMessage message = new LogMessage();
            message.Message = line;
            message.Severity = severity;
            this.Messages.Add(message);
            return (message);
        }

        private void Close()
        {
            m_Closed = true;
            if (null != m_Reader)
                m_Reader.Dispose();
            m_Reader = null;
            m_Stream = null;
        }
        #endregion // Private Methods

        #region Private Members
        private FileStream m_Stream;
        private StreamReader m_Reader;
        private bool m_Closed;
        private readonly StringBuilder m_Pending = new StringBuilder();
        private LogMessage m_StackOf;
        private List<String> m_SuccessMessages;
        private List<String> m_FailureMessages;
        #endregion // Private Members
    }
}
