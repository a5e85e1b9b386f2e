/*
 * Adds the project name, the name of its core project and the branch name of one branch to each
 * telemetry item passed to Initialise, if that item supports properties. The constructor reads and
 * interns all three strings once, so each Initialise call only writes cached values.
 * TelemetryClientFactory adds this initialiser to a client after the tools configuration
 * initialiser.
 */
namespace LORVIVIO.Editor.Telemetry
{
    using System;
    using LORVIVIO.Configuration;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.DataContracts;
    using LORVIVIO.Telemetry.Extensibility;

    /// <summary>
    /// Project configuration telemetry event initialiser.
    /// </summary>
    public class GameProjectConfigurationInitialiser : ITelemetryInitialiser
    {
        #region Fields
        /// <summary>
        /// The values are captured at construction, so later renames of the project or branch are
        /// not seen here.
        /// </summary>
        private readonly String _projectName;

        private readonly String _coreProjectName;

        private readonly String _branchName;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="GameProjectConfigurationInitialiser"/> class.
        /// </summary>
        public GameProjectConfigurationInitialiser(IBranch branch)
        {
            if (branch == null)
            {
                throw new ArgumentNullException("branch");
            }

            IProject project = branch.Project;
            // String.Intern returns the pooled instance, so clients built for the same branch
            // share one string; a null name makes it throw ArgumentNullException.
            this._projectName = String.Intern(project.Name);
            this._coreProjectName = GetProjectCoreName(project);
            this._branchName = String.Intern(branch.Name);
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
            ISupportsProperties telemetryProperty = telemetry as ISupportsProperties;
            // Telemetry without a property bag is left unchanged.
            if (null != telemetryProperty)
            {
                // The indexer replaces any value already stored under these keys rather than
                // throwing on duplicates.
                telemetryProperty.Properties["CoreProjectName"] = this._coreProjectName;
                telemetryProperty.Properties["ProjectName"] = this._projectName;
                telemetryProperty.Properties["BranchName"] = this._branchName;
            }
        }
        #endregion // ITelemetryInitialiser Interface Methods

        #region Private Methods
        /// <summary>
        /// A core project reports its own name, and a DLC reports the name of the core project it
        /// belongs to; for example, a DLC on a core named Base yields Base. IProjectCore is tested
        /// first, so a type implementing both counts as core.
        /// </summary>
        private string GetProjectCoreName(IProject project)
        {
            if (project is IProjectCore)
            {
                return String.Intern((project as IProjectCore).Name);
            }
            else if (project is IProjectDLC)
            {
                return String.Intern((project as IProjectDLC).CoreProject.Name);
            }

            // Any other project type makes the constructor fail, so no initialiser exists with an
            // empty core name.
            throw new NotSupportedException(String.Format("Unsupported project interface '{0}'.", project.GetType()));
        }
        #endregion // Private Methods
    }
}
