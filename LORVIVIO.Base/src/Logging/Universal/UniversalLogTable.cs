using System;
using System.Diagnostics;
using System.Collections.Generic;
using SC = System.Collections.Generic;
using System.Data;	// for new style collection of log messages.
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Summary description for UniversalLog Table.
    /// This is a wrapping of Universal Log to report the log events as if 
    /// it were just a simple log file, but in fact used universal log to report errors.
    /// </summary>
    public class UniversalLogTable : IUniversalLogTarget
    {
        /// <summary>
        /// A structure that stores individual log messages.
        /// </summary>
        public struct sLogMessage
        {
            /// <summary>
            /// createNew defaults to false. GetContentsByKey never sets it, so messages read back
            /// from the table always have it false.
            /// </summary>
            public sLogMessage(string type, string time, string message, string context, bool createNew = false)
            {
                mType = type;
                mTime = time;
                mMessage = message;
                mContext = context;
                mCreateNew = createNew;
            }

            public string mType;
            public string mTime;
            public string mMessage;
            public string mContext;
            
            public bool mCreateNew;
        }

        // Hmm, overloaded from target interface.
        public bool Enabled
        {
            get
            {
                // This is always true and the setter ignores its value, so this target cannot be
                // turned off through the interface.
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// A DataTable object that contains each log message.
        /// </summary>
        public DataTable Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        private DataTable m_data;

        // Hmm, overloaded from target interface.
        public bool Timestamp
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Flag tracking whether any errors have been in the log. 
        /// </summary>
        public bool HasErrors
        {
            get { return m_bHasErrors; }
            protected internal set { m_bHasErrors = value; }
        }
        protected bool m_bHasErrors;
        
        /// <summary>
        /// Flag tracking whether any warnings have been in the log. 
        /// </summary>
        public bool HasWarnings
        {
            get { return m_bHasWarnings; }
            protected internal set { m_bHasWarnings = value; }
        }
        protected bool m_bHasWarnings;

        private string CurrentContext = null;

        #region Constructor(s)
        /// <summary>
        /// Constructor for the XmlLog object.
        /// </summary>
        public UniversalLogTable()
        {
            Init();
        }

        /// <summary>
        /// Rehook ourselves to the static singleton logging system again.
        /// </summary>
        public void ConnectToStaticLog()
        {
            // LogDebug is not hooked here, so debug output from the static Log never reaches this
            // table. Calling this twice subscribes twice and duplicates every row.
            Log.LogError += LogError;
            Log.LogWarning += LogWarning;
            Log.LogMessage += LogMessage;
        }

        #endregion

        #region Logging Methods
        /// <summary>
        /// Log a message to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public virtual void LogMessage(object sender, LogMessageEventArgs e)
        {
            LogMessage("message", e);
        }

        /// <summary>
        /// Log a warning to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public virtual void LogWarning(object sender, LogMessageEventArgs e)
        {
            HasWarnings = true;
            LogMessage("warning", e);
        }

        /// <summary>
        /// Log an error to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public virtual void LogError(object sender, LogMessageEventArgs e)
        {
            HasErrors = true;
            LogMessage("error", e);
        }

        /// <summary>
        /// Log a debug message to this generic log file.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public virtual void LogDebug(object sender, LogMessageEventArgs e)
        {
            LogMessage("debug", e);
        }

        #endregion

        /// <summary>
        /// The context is stamped on every row logged after this call. Rows already in the table
        /// keep the context they were logged with.
        /// </summary>
        public void SetContext(string name, bool dumpContents = false)
        {
            CurrentContext = name;

            if (dumpContents)
            {
                // The rows are enumerated from a snapshot taken by Select, because Delete detaches
                // rows that were added since the last AcceptChanges. Select leaves out rows already
                // marked as Deleted.
                foreach (DataRow row in Data.Select())
                {
                    if (row.ItemArray[0].ToString() == name)
                        row.Delete();
                }
            }
        }
        /// <summary>
        /// An empty RowKey returns every row, and an unknown column returns an empty list. Each
        /// result holds Type, Time, Message and MessageContext, and leaves out column 0, Context.
        /// </summary>
        public SC.List<sLogMessage> GetContentsByKey(string ColumnKey, string RowKey)
        {
            SC.List<sLogMessage> messages = new SC.List<sLogMessage>();

            // find the right column
            int index = Data.Columns.IndexOf(ColumnKey);

            // if something exists, only then build up the contents list
            if (-1 != index)
            {
                foreach (DataRow row in Data.Rows)
                {
                    // if we're not on a column key, or matching the right key, then add.
                    if (("" == RowKey) || (row.ItemArray[index].ToString() == RowKey))
                    {
                        // These positions follow the column order set in Init: 0 Context, 1 Type,
                        // 2 Time, 3 Message, 4 MessageContext.
                        messages.Add(new sLogMessage(row[1].ToString(), row[2].ToString(), row[3].ToString(), row[4].ToString()));
                    }
                }
            }
            return messages;
        }

        private void Init()
        {
            Data = new DataTable();

            Data.Columns.Add("Context", typeof(string));
            Data.Columns.Add("Type", typeof(string));
            Data.Columns.Add("Time", typeof(string));
            Data.Columns.Add("Message", typeof(string));
            Data.Columns.Add("MessageContext", typeof(string));

            // Setting a context here keeps CurrentContext non-null before the first row is logged,
            // which LogMessage asserts.
            SetContext("default");
        }

        public virtual void LogMessage(string elemName, LogMessageEventArgs e)
        {
            Debug.Assert(CurrentContext != null);

            // The value order must match the columns added in Init. The time is only a long time
            // string with no date, so rows from different days cannot be told apart.
            Data.Rows.Add(new object[] { CurrentContext, elemName, DateTime.Now.ToLongTimeString(), e.Message, e.Context });
        }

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
        /// Rows are added at once, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// The table stays readable after shutdown.
        /// </summary>
        public void Shutdown()
        {
        }
        #endregion // ILogTarget
    }
}
