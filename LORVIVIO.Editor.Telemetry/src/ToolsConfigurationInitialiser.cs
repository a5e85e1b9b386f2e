/*
 * Adds the tools branch name, the expected tools version label and the studio name from a
 * configuration to each telemetry item that supports properties. The constructor checks each chain
 * of config objects for nulls, throwing NullReferenceException with a message naming the missing
 * value. It then interns each string, so Initialise only copies the cached values.
 */
namespace LORVIVIO.Editor.Telemetry
{
    using System;
    using LORVIVIO.Configuration;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.DataContracts;
    using LORVIVIO.Telemetry.Extensibility;

    /// <summary>
    /// Tools configuration telemetry event initialiser.
    /// </summary>
    public class ToolsConfigurationInitialiser : ITelemetryInitialiser
    {
        #region Fields
        /// <summary>
        /// The values are read once in the constructor, so later changes to the config are not seen
        /// by this initialiser.
        /// </summary>
        private readonly String _toolsBranchName;

        private readonly String _toolsVersion;

        private readonly String _studio;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsConfigurationInitialiser"/> class.
        /// </summary>
        public ToolsConfigurationInitialiser(IConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Both the branch object and its name are checked, so a branch with no name fails here
            // with a clear message instead of inside String.Intern.
            if (null == config.CurrentToolsBranch || null == config.CurrentToolsBranch.Name)
            {
                throw new NullReferenceException("CurrentToolsBranch (Name) is null!");
            }
            this._toolsBranchName = String.Intern(config.CurrentToolsBranch.Name);

            // Each link of Version.ExpectedToolsVersion.Label is tested left to right, and the ||
            // short-circuits, so no deeper member is read once a null is found.
            if (null == config.Version || null == config.Version.ExpectedToolsVersion || null == config.Version.ExpectedToolsVersion.Label)
            {
                throw new NullReferenceException("Expected Tools Version is null!");
            }
            this._toolsVersion = String.Intern(config.Version.ExpectedToolsVersion.Label);

            if (null == config.CurrentStudio || null == config.CurrentStudio.Name)
            {
                throw new NullReferenceException("Current Studio (Name) is null!");
            }
            this._studio = String.Intern(config.CurrentStudio.Name);
        }
        #endregion // Constructor(s)

        #region ITelemetryInitialiser Interface Methods
        /// <summary>
        /// Initializes telemetry with additional information.
        /// </summary>
        /// <param name="telemetry">
        /// Telemetry object to initialize.
        /// </param>
        public void Initialise(ITelemetry telemetry)
        {
            // Items that do not implement ISupportsProperties pass through untouched.
            ISupportsProperties telemetryProperty = telemetry as ISupportsProperties;
            if (null != telemetryProperty)
            {
                // These keys differ from those written by the project and package initialisers, so
                // the three do not overwrite each other. A value already stored under one of these
                // keys is replaced.
                telemetryProperty.Properties["ToolsBranchName"] = this._toolsBranchName;
                telemetryProperty.Properties["ToolsVersion"] = this._toolsVersion;
                telemetryProperty.Properties["Studio"] = this._studio;
            }
        }
        #endregion // ITelemetryInitialiser Interface Methods
    }
}
