using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;
using P4API;

namespace LORVIVIO.TechArt.Automation
{
    /// <summary>
    /// Base of the XML-serialised automation tasks: gives each run a cache folder, a log, an optional
    /// pending changelist with its pre-execute Perforce commands, and the managed processes the task
    /// launches.
    /// </summary>
    public abstract class Task
    {
        #region Element Members
        /// <summary>
        /// Unique id of the task (job) being run.
        /// </summary>
        [XmlElement]
        public Guid ID { get; set; }

        /// <summary>
        /// Description; also the description of the pending changelist.
        /// </summary>
        [XmlElement]
        public String Description { get; set; }
        #endregion // Element Members

        #region Public Properties
        /// <summary>
        /// Log the task and its processes write to; created on first run when not set.
        /// </summary>
        [XmlIgnore]
        public IUniversalLog Log { get; set; }
        #endregion // Public Properties

        #region Protected Members
        /// <summary>
        /// Tools configuration of the run.
        /// </summary>
        protected IConfig _Config;

        /// <summary>
        /// Folder holding this run's files (one sub-folder per managed process).
        /// </summary>
        protected String _CachePath;

        /// <summary>
        /// Pending changelist of the run; null when run without a Perforce connection.
        /// </summary>
        protected P4PendingChangelist _PendingChangelist;

        /// <summary>
        /// Perforce commands (command, arguments) run before the task; empty by default.
        /// </summary>
        protected virtual List<Tuple<String, String[]>> _PreExecuteP4CommandList
        {
            get { return new List<Tuple<String, String[]>>(); }
        }
        #endregion // Protected Members

        #region Public Methods
        /// <summary>
        /// Runs the task: creates the cache folder, and with a Perforce connection a pending
        /// changelist and the pre-execute commands, then the task's own work.
        /// </summary>
        /// <param name="config">Tools configuration.</param>
        /// <param name="cachePath">Folder for this run's files.</param>
        /// <param name="p4">Perforce connection, or null to run without source control.</param>
        public void Execute(IConfig config, String cachePath, P4 p4 = null)
        {
            _Config = config;
            _CachePath = cachePath;
            Directory.CreateDirectory(_CachePath);
            if (null == Log)
                Log = LogFactory.CreateUniversalLog(GetType().Name);

            if (null != p4)
            {
                _PendingChangelist = p4.CreatePendingChangelist(Description ?? GetType().Name);
                foreach (Tuple<String, String[]> Command in _PreExecuteP4CommandList)
                {
                    _LogMessage("p4 {0} {1}", Command.Item1, String.Join(" ", Command.Item2));
                    p4.Run(Command.Item1, Command.Item2);
                }
            }

            _LogMessage("Executing {0} ({1}).", GetType().Name, ID);
            _ExecuteInternal();
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// The task's own work.
        /// </summary>
        protected abstract void _ExecuteInternal();

        /// <summary>
        /// Creates a managed process whose files go to a sub-folder of the cache named after it.
        /// </summary>
        protected ManagedProcess _CreateManagedProcess(String Name)
        {
            return new ManagedProcess(Name, Path.Combine(_CachePath, Name), this);
        }

        protected void _LogMessage(String Format, params Object[] Args)
        {
            Log.Message(Format, Args);
        }

        protected void _LogMessageContext(String Context, String Message)
        {
            Log.MessageCtx(Context, "{0}", Message);
        }
        #endregion // Protected Methods
    }
}
