using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// One log message as a row of the log view.
    /// </summary>
    public class LogMessageViewModel
    {
        #region Constructors
        /// <summary>
        /// Wraps the specified log message.
        /// </summary>
        public LogMessageViewModel(LogMessage message)
        {
            this.LogMessage = message;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The wrapped log message.
        /// </summary>
        public LogMessage LogMessage { get; }

        /// <summary>
        /// The level of the message.
        /// </summary>
        public LogLevel Level => this.LogMessage.Level;

        /// <summary>
        /// The time the message was logged.
        /// </summary>
        public DateTime Timestamp => this.LogMessage.Timestamp;

        /// <summary>
        /// The context the message was logged under.
        /// </summary>
        public String Context => this.LogMessage.Context;

        /// <summary>
        /// The text of the message.
        /// </summary>
        public String Message => this.LogMessage.Message;

        /// <summary>
        /// True for the error levels (tool exception, tool error, error).
        /// </summary>
        public bool IsError => this.Level == LogLevel.ToolException || this.Level == LogLevel.ToolError || this.Level == LogLevel.Error;
        #endregion

        #region Methods
        /// <summary>
        /// The message as one line: time, level, context and text.
        /// </summary>
        public override String ToString()
        {
            return $"{this.Timestamp:yyyy-MM-dd HH:mm:ss} [{this.Level}] {this.Context}: {this.Message}";
        }
        #endregion
    }
}
