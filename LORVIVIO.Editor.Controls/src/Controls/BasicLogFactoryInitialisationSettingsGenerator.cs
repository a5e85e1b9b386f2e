/*
 * Supplies the fallback log location used when no location option was given. Each run is placed in
 * its own directory below a fixed base, named from the process start time and id, so separate runs
 * do not share a directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.InitialisationSettings;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Generates the settings based on the options entered
    /// </summary>
    internal class BasicLogFactoryInitialisationSettingsGenerator : LogFactoryInitialisationSettingsGenerator
    {
        #region Fields

        private readonly string _logDirectoryBase;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// A null base is rejected here, so GenerateSettings can always combine paths with it.
        /// </summary>
        public BasicLogFactoryInitialisationSettingsGenerator(string logDirectoryBase)
        {
            if (logDirectoryBase == null)
            {
                throw new ArgumentNullException("logDirectoryBase");
            }

            _logDirectoryBase = logDirectoryBase;
        }

        #endregion Constructors

        #region Methods

        protected override IInitialisationSettings GenerateSettings(LogFileFormat logFormat)
        {
            Process process = Process.GetCurrentProcess();
            // For process id 4321 this produces a name shaped like yyyyMMdd-HHmmss-4321, formatted
            // from the local start time.
            string processInstanceDirectory = String.Format(
                ProcessInstanceFormat, process.StartTime, process.Id);

            string logDirectory = Path.Combine(_logDirectoryBase, processInstanceDirectory);

            // The process name goes to LogDirectorySettings together with the per-run directory
            // and the format.
            return new LogDirectorySettings(logDirectory, logFormat, process.ProcessName);
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.BasicLogFactoryInitialisationSettingsGenerator {Class}
} // LORVIVIO.Editor.Controls {Namespace}
