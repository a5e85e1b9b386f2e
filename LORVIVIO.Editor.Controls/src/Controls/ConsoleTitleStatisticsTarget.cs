using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.Logging.Targets;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Counts log messages like <see cref="StatisticsTarget"/> and shows the exception, error
    /// and warning counts in the console window title.
    /// </summary>
    public class ConsoleTitleStatisticsTarget : StatisticsTarget
    {
        #region Fields
        /// <summary>
        /// The title the counts are appended to.
        /// </summary>
        private readonly string _baseTitle;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ConsoleTitleStatisticsTarget"/> class.
        /// </summary>
        /// <param name="baseTitle">
        /// The title the counts are appended to.
        /// </param>
        public ConsoleTitleStatisticsTarget(string baseTitle)
        {
            this._baseTitle = baseTitle ?? String.Empty;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the title text for the current counts, for example
        /// "App - 0 exceptions, 2 errors, 1 warnings".
        /// </summary>
        public string Title
        {
            get
            {
                return String.Format(
                    "{0} - {1} exceptions, {2} errors, {3} warnings",
                    this._baseTitle,
                    this.GetMessageCountForLevel(LogLevel.ToolException),
                    this.GetMessageCountForLevel(LogLevel.ToolError) + this.GetMessageCountForLevel(LogLevel.Error),
                    this.GetMessageCountForLevel(LogLevel.Warning));
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Resets the counts and the title.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            this.UpdateTitle();
        }

        /// <summary>
        /// Counts the messages and updates the title.
        /// </summary>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            base.ProcessMessagesCore(messages);
            this.UpdateTitle();
        }

        /// <summary>
        /// Writes the title to the console window; a console whose output is redirected has no
        /// window title to set.
        /// </summary>
        private void UpdateTitle()
        {
            if (!Console.IsOutputRedirected)
            {
                Console.Title = this.Title;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.ConsoleTitleStatisticsTarget {Class}
} // LORVIVIO.Editor.Controls {Namespace}
