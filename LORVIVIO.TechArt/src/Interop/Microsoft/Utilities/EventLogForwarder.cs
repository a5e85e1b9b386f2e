using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Writes each new Application log error that a query matches to a log, while enabled.
    /// Where the event log can't be watched (the watcher types exist on Windows only), nothing is
    /// forwarded.
    /// </summary>
    public sealed class EventLogForwarder : IDisposable
    {
        #region Fields
        /// <summary>
        /// The event log watcher; held as IDisposable so that this class loads where the watcher
        /// type does not exist.
        /// </summary>
        private readonly IDisposable _watcher;
        private readonly EventLogErrorQuery _query;
        private readonly ILog _log;
        private bool _enabled;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Whether matching entries are forwarded; true from construction when the log can be
        /// watched.
        /// </summary>
        public bool Enabled
        {
            get { return this._enabled; }
            set
            {
                if (this._watcher != null)
                {
                    SetWatcherEnabled(this._watcher, value);
                    this._enabled = value;
                }
            }
        }
        #endregion // Properties

        #region Constructors
        public EventLogForwarder(EventLogErrorQuery query, ILog log)
        {
            this._query = query;
            this._log = log;
            try
            {
                this._watcher = this.CreateWatcher();
                this.Enabled = true;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is DllNotFoundException || ex is UnauthorizedAccessException)
            {
                this._watcher?.Dispose();
                this._watcher = null;
            }
        }
        #endregion // Constructors

        #region Methods
        public void Dispose()
        {
            this._watcher?.Dispose();
        }

        private IDisposable CreateWatcher()
        {
            try
            {
                EventLogWatcher watcher = new EventLogWatcher(SystemUtilities.CreateEventLogQuery(this._query));
                watcher.EventRecordWritten += this.OnEventRecordWritten;
                return watcher;
            }
            catch (EventLogException)
            {
                return null;
            }
        }

        private static void SetWatcherEnabled(IDisposable watcher, bool enabled)
        {
            ((EventLogWatcher)watcher).Enabled = enabled;
        }

        private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            EventRecord record = e.EventRecord;
            if (record != null && record.Properties.Any(p => p.Value != null && this._query.MatchesProcessId(p.Value.ToString())))
            {
                this._log.Error("Event log: {0}", record.FormatDescription() ?? record.Id.ToString());
            }
        }
        #endregion // Methods
    }
}
