using System;
using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Which Application log errors to look for: those naming an executable, written by one of its
    /// processes, since a time (all of them without one).
    /// </summary>
    public sealed class EventLogErrorQuery
    {
        #region Fields
        private readonly Regex _processIdRegex;
        #endregion // Fields

        #region Properties
        public String ExecutableName { get; }

        public Int32 ProcessId { get; }

        public DateTime? StartTime { get; }
        #endregion // Properties

        #region Constructors
        public EventLogErrorQuery(String executableName, Int32 processId, DateTime? startTime)
        {
            this.ExecutableName = executableName;
            this.ProcessId = processId;
            this.StartTime = startTime;
            this._processIdRegex = new Regex(String.Format(@"^(0x0*{0:x}|{1})$", processId, processId), RegexOptions.IgnoreCase);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Whether an entry's data value names the process, in decimal or as 0x hex.
        /// </summary>
        public bool MatchesProcessId(String value)
        {
            return this._processIdRegex.IsMatch(value);
        }
        #endregion // Methods
    }

    /// <summary>
    /// An error entry read from the Application log.
    /// </summary>
    public sealed class EventLogErrorRecord
    {
        #region Fields
        private readonly String _description;
        #endregion // Fields

        #region Properties
        public String ProviderName { get; }
        #endregion // Properties

        #region Constructors
        public EventLogErrorRecord(String providerName, String description)
        {
            this.ProviderName = providerName;
            this._description = description;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// The entry's message text.
        /// </summary>
        public String FormatDescription()
        {
            return this._description;
        }
        #endregion // Methods
    }
}
