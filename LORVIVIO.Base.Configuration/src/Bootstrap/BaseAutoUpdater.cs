using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Base.Configuration.Bootstrap
{
    /// <summary>
    /// Base of the auto updaters: watches an executable's files and, when a derived class finds
    /// them changed, asks for a restart of the executable.
    /// </summary>
    public abstract class BaseAutoUpdater
    {
        #region Fields
        /// <summary>
        /// Files watched for changes.
        /// </summary>
        private readonly List<String> m_files;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Executable restarted when its files change.
        /// </summary>
        public String PathToExe { get; private set; }

        /// <summary>
        /// True to restart (and exit this process) as soon as a change is found; otherwise
        /// RestartRequested lets the host decide and call Restart.
        /// </summary>
        public bool ForceRestart { get; private set; }

        /// <summary>
        /// Arguments the executable is restarted with.
        /// </summary>
        public String[] Arguments { get; private set; }
        #endregion // Properties

        #region Events
        /// <summary>
        /// Raised when a watched file has changed.
        /// </summary>
        public event EventHandler RestartRequested;
        #endregion // Events

        #region Constructor(s)
        /// <summary>
        /// addExecutable: whether the executable itself is one of the watched files.
        /// </summary>
        protected BaseAutoUpdater(String pathToExe, bool addExecutable, bool forceRestart, String[] arguments)
        {
            this.PathToExe = pathToExe;
            this.ForceRestart = forceRestart;
            this.Arguments = arguments ?? new String[0];
            m_files = new List<String>();
            if (addExecutable)
                m_files.Add(pathToExe);
        }

        /// <summary>
        /// Constructor; the executable is watched.
        /// </summary>
        protected BaseAutoUpdater(String pathToExe, bool forceRestart, String[] arguments)
            : this(pathToExe, true, forceRestart, arguments)
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Starts watching.
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Prepares the files (OnBeforeRestart) and starts the executable again with its arguments.
        /// </summary>
        public void Restart()
        {
            OnBeforeRestart();
            String arguments = String.Join(" ", this.Arguments.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            Process.Start(new ProcessStartInfo(this.PathToExe, arguments) { UseShellExecute = false });
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Files watched for changes.
        /// </summary>
        protected IEnumerable<String> GetFiles()
        {
            return m_files;
        }

        /// <summary>
        /// Called before the executable is started again.
        /// </summary>
        protected virtual void OnBeforeRestart()
        {
        }

        /// <summary>
        /// A watched file changed: tells the host, and with ForceRestart restarts and exits.
        /// </summary>
        protected void OnRestartRequest()
        {
            EventHandler handler = this.RestartRequested;
            if (null != handler)
                handler(this, EventArgs.Empty);
            if (this.ForceRestart)
            {
                Restart();
                Environment.Exit(0);
            }
        }
        #endregion // Protected Methods
    }

} // LORVIVIO.Base.Configuration.Bootstrap namespace
