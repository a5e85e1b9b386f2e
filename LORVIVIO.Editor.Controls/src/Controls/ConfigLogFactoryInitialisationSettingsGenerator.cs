namespace LORVIVIO.Editor.Controls
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.Logging.InitialisationSettings;
    using LORVIVIO.Base.Logging.Model;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Log factory initialisation settings object that can be used to generate settings for use
    /// with the library using a configuration object for all settings.
    /// </summary>
    public class ConfigLogFactoryInitialisationSettingsGenerator : LORVIVIO.Base.Logging.LogFactoryInitialisationSettingsGenerator
    {
        #region Fields

        /// <summary>
        /// The initialisation mode that will be used when generating the settings object.
        /// </summary>
        private readonly InitialisationMode _intialisationMode;

        /// <summary>
        /// The value that tells the log factory initialisation object the tools log directory
        /// it should use for log files.
        /// </summary>
        private readonly string _toolsLogDirectory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ConfigLogFactoryInitialisationSettingsGenerator"/> class.
        /// </summary>
        /// <param name="toolsConfig">
        /// The tools configuration that is the source of most of the settings needed for the
        /// log factory to be configured and initialised.
        /// </param>
        /// <param name="mode">
        /// The initialisation mode that should be used when configuring the log factory.
        /// </param>
        public ConfigLogFactoryInitialisationSettingsGenerator(IToolsConfig toolsConfig, InitialisationMode mode)
            : this(toolsConfig, mode, true)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ConfigLogFactoryInitialisationSettingsGenerator"/> class.
        /// </summary>
        /// <param name="toolsConfig">
        /// The tools configuration that is the source of most of the settings needed for the
        /// log factory to be configured and initialised.
        /// </param>
        /// <param name="mode">
        /// The initialisation mode that should be used when configuring the log factory.
        /// </param>
        /// <param name="attachFileLogTarget">
        /// The value used by the base constructor (specifying whether the constructed settings
        /// should have a file log target attached to the log factory).
        /// </param>
        public ConfigLogFactoryInitialisationSettingsGenerator(IToolsConfig toolsConfig, InitialisationMode mode, bool attachFileLogTarget)
            : base(attachFileLogTarget)
        {
            // The config is read only once, here, so later changes to its log directory do not
            // reach this generator.
            if (toolsConfig == null)
            {
                throw new ArgumentNullException("toolsConfig");
            }

            _intialisationMode = mode;
            _toolsLogDirectory = toolsConfig.ToolsLogsDirectory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Override to provide the settings generation.
        /// </summary>
        /// <param name="logFormat">
        /// The format that the log output will be in.
        /// </param>
        /// <param name="attachFileLogTarget">
        /// Passed along from the static Generate method on the base class.
        /// </param>
        /// <returns>
        /// Generated log factory initialisation settings object.
        /// </returns>
        protected override IInitialisationSettings GenerateSettings(LogFileFormat logFormat, bool attachFileLogTarget)
        {
            // LogDirectory gives each run its own folder under the tools log directory, named
            // after the process and then its start time and id, for example
            // "20240101-093000-1234", so concurrent or repeated runs never share log files.
            if (this._intialisationMode == InitialisationMode.LogDirectory)
            {
                Process process = Process.GetCurrentProcess();
                string workingDirectory = string.Format("{0:yyyyMMdd-HHmmss}-{1}", process.StartTime, process.Id);

                return new LogDirectorySettings(
                    Path.Combine(this._toolsLogDirectory, process.ProcessName, workingDirectory),
                    logFormat,
                    attachFileLogTarget,
                    process.ProcessName);
            }
            else if (this._intialisationMode == InitialisationMode.LegacyParentProcess)
            {
                return new LegacyParentModeSettings(logFormat, this._toolsLogDirectory);
            }
            else
            {
                // Any other mode has no settings type, so generation fails instead of falling back
                // to a default.
                throw new ArgumentOutOfRangeException("Initialisation mode.");
            }
        }

        #endregion
    } // LORVIVIO.Editor.Controls.ConfigLogFactoryInitialisationSettingsGenerator {Class}
} // LORVIVIO.Editor.Controls {Namespace}
