using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Very simple class for managing a log file on an environment.
    /// </summary>
    [Obsolete("Use UniveralLogFile instead.")]
    public class GenericLogFile : ILogTarget
    {
        #region Private Constants

        /// <summary>
        /// Prefix used for error messages.
        /// </summary>
        private const string sC_s_str_ErrorPrefix = "Error: ";

        /// <summary>
        /// Prefix used for warning messages.
        /// </summary>
        private const string sC_s_str_WarningPrefix = "Warning: ";

        /// <summary>
        /// Prefix used for debug messages.
        /// </summary>
        private const string sC_s_str_DebugPrefix = "Debug: ";

        #endregion Private Constants

        #region Member Variables

        /// <summary>
        /// Flag tracking whether the log target is enabled.
        /// </summary>
        private bool m_bEnabled;

        /// <summary>
        /// Flag tracking whether the log target is timestamping.
        /// </summary>
        private bool m_bTimestamp;

        /// <summary>
        /// Text file writer to hold the log itself.
        /// </summary>
        private StreamWriter m_TextFileWriter;

        private FileStream m_TextFileStream;

        /// <summary>
        /// Log filename for this generic log file.
        /// </summary>
        private string m_sFilename;

        /// <summary>
        /// Flag tracking whether any errors have been in the log. 
        /// </summary>
        protected bool m_bHasErrors;

        /// <summary>
        /// Flag tracking whether any warnings have been in the log. 
        /// </summary>
        protected bool m_bHasWarnings;
        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Log filename for this generic log file.
        /// </summary>
        public string Filename
        {
            get { return ( m_sFilename ); }
        }

        /// <summary>
        /// Flag tracking whether the log target is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        /// <summary>
        /// Flag tracking whether the log target is timestamping.
        /// </summary>
        public bool Timestamp
        {
            get
            {
                return m_bTimestamp;
            }
            set
            {
                m_bTimestamp = value;
            }
        }

        /// <summary>
        /// Flag tracking whether any errors have been in the log. 
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return m_bHasErrors;
            }
            protected internal set
            {
                m_bHasErrors = value;
            }
        }
        
        /// <summary>
        /// Flag tracking whether any warnings have been in the log. 
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return m_bHasWarnings;
            }
            protected internal set
            {
                m_bHasWarnings = value;
            }
        }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor for the GenericLogFile object.
        /// </summary>
        public GenericLogFile(string sFilename)
        {
            Enabled = true;
            Timestamp = true;

            m_sFilename = sFilename;

            // This check only runs in Debug builds. In Release a null name throws
            // NullReferenceException here, and an empty name makes the FileStream constructor
            // throw instead.
            Debug.Assert(m_sFilename.Length > 0);

            // FileMode.Create truncates any existing log, so each instance starts the file empty.
            // FileShare.Read lets other processes view the log while it is open, but not write to
            // it.
            m_TextFileStream = new FileStream(m_sFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
            m_TextFileWriter = new StreamWriter(m_TextFileStream);
        }

        /// <summary>
        /// Constructor for the GenericLogFile object.
        /// </summary>
        public GenericLogFile(string sFilename, bool timestamp)
        {
            Enabled = true;
            Timestamp = timestamp;

            m_sFilename = sFilename;

            Debug.Assert(m_sFilename.Length > 0);

            m_TextFileStream = new FileStream(m_sFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
            m_TextFileWriter = new StreamWriter(m_TextFileStream);
        }
        #endregion Constructor(s)

        #region Flush & Close Methods
        /// <summary>
        /// Flush the current log buffer to disk.
        /// </summary>
        public void Flush()
        {
            Debug.Assert(null != m_TextFileWriter);
            // The lock is taken on the shared writer, as the logging methods do, so a flush never
            // runs in the middle of another thread's write.
            lock (m_TextFileWriter)
            {
                m_TextFileWriter.Flush();
            }
        }

        /// <summary>
        /// Close the file stream and writer.
        /// </summary>
        public void Close()
        {
            Debug.Assert(null != m_TextFileWriter);
            // The writer is closed first so its buffered text is flushed into the stream. Closing
            // the stream first would lose that pending output.
            m_TextFileWriter.Close();
            m_TextFileStream.Close();
        }
        #endregion

        #region Logging Methods
        /// <summary>
        /// Log a message to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogMessage(object sender, LogMessageEventArgs e)
        {
            Debug.Assert(null != m_TextFileWriter);
            if (!Enabled)
                return;
			
			
			// Write failures are swallowed so that logging can never throw back into the code that
			// raised the event.
			try
			{
				TextWriter tw = TextWriter.Synchronized(m_TextFileWriter);
				// The lock is taken on the shared writer, so the timestamp and the message are
				// written together without interleaving with other threads.
				lock (m_TextFileWriter)
				{
					if (Timestamp)
						tw.Write(DateTime.Now.ToString() + " ");
					tw.WriteLine(e.Message);
					// Flushing after every line means the log is complete up to the last message,
					// even if the process dies without calling Close.
					tw.Flush();
				}
			}
			catch (Exception)
			{
			}

        }

        /// <summary>
        /// Log an error to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogError(object sender, LogMessageEventArgs e)
        {
            Debug.Assert(null != m_TextFileWriter);
            if (!Enabled)
                return;
			
			// This is set only while the target is enabled. LogWarning sets its flag before the
			// Enabled check, so a disabled target still reports HasWarnings but not HasErrors.
			HasErrors = true;

			try
			{
				TextWriter tw = TextWriter.Synchronized(m_TextFileWriter);
				lock (m_TextFileWriter)
				{
					if (Timestamp)
						tw.Write(DateTime.Now.ToString() + " ");
					tw.WriteLine(sC_s_str_ErrorPrefix + e.Message);
					tw.Flush();
				}
			}
			catch (Exception)
			{
			}

        }

        /// <summary>
        /// Log a warning to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogWarning(object sender, LogMessageEventArgs e)
        {
            Debug.Assert(null != m_TextFileWriter);
			// This is set even when disabled. Compare LogError, which returns first.
			HasWarnings = true;
			if (!Enabled)
				return;
			
			try
			{
				TextWriter tw = TextWriter.Synchronized(m_TextFileWriter);
				lock (m_TextFileWriter)
				{
					if (Timestamp)
						tw.Write(DateTime.Now.ToString() + " ");
					tw.WriteLine(sC_s_str_WarningPrefix + e.Message);
					tw.Flush();
				}
			}
			catch (Exception)
			{
			}
        }

        /// <summary>
        /// Log a debug message to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogDebug(object sender, LogMessageEventArgs e)
        {
            Debug.Assert(null != m_TextFileWriter);
		
			if (!Enabled)
				return;
			
			try
			{
				TextWriter tw = TextWriter.Synchronized(m_TextFileWriter);
				lock (m_TextFileWriter)
				{
					if (Timestamp)
						tw.Write(DateTime.Now.ToString() + " ");
					tw.WriteLine(sC_s_str_DebugPrefix + e.Message);
					tw.Flush();
				}
			}
			catch (Exception)
			{
			}
        }
        #endregion Logging Methods

        #region ILogTarget
        /// <summary>
        /// Level override used by the logs this target is attached to.
        /// </summary>
        public LogLevel? LogLevelOverride { get; set; }

        /// <summary>
        /// Not used by this target.
        /// </summary>
        public bool ShowContext { get; set; }

        /// <summary>
        /// Hands messages from a log to the handler of their level.
        /// </summary>
        public void ProcessMessages(params LogMessage[] messages)
        {
            LogTargetRouting.Route(this, messages, LogMessage, LogError, LogWarning, LogDebug);
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Shutdown()
        {
            this.Close();
        }
        #endregion // ILogTarget

        private delegate void LogText(object sender, LogMessageEventArgs e);
    }

    #region Port of NSCLog (LogFile)

    /// <summary>
    /// FileLog prints all messages to a log file.
    /// </summary>
    [Obsolete("Use UniversalLogFile instead.")]
    public class LogFile : GenericLogFile
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor for the FileLog object.
        /// </summary>
        /// <param name="sFilename">Filename of the file log file.</param>
        public LogFile(string sFilename)
            : base(sFilename)
        {
            // Register a number of events.
            Log.LogMessage += base.LogMessage;
            Log.LogError += base.LogError;
            Log.LogWarning += base.LogWarning;
            Log.LogDebug += base.LogDebug;
        }
        #endregion
    }
    #endregion Port of FileLog
}
