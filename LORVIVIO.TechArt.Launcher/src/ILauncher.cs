namespace LORVIVIO.TechArt.Launcher
{
    using System;

    /// <summary>
    /// Runs a tool launch and reports when configuration and launch complete.
    /// </summary>
    public interface ILauncher
    {
        #region Properties
        /// <summary>
        /// Gets the friendly name of the engineer who created this 
        /// application.
        /// </summary>
        String AppDeveloperFriendlyName { get; }

        /// <summary>
        /// Gets the developer username associated with the developer
        /// who worked on this project.
        /// </summary>
        String AppDeveloperName { get; }

        /// <summary>
        /// Gets the friendly name of the application.
        /// </summary>
        String AppFriendlyName { get; }

        /// <summary>
        /// Gets the name of the launcher application.
        /// </summary>
        String AppName { get; }
        #endregion // Properties
        #region Methods

        void FocusLaunchedAppMainWindow();

        /// <summary>
        /// Forces (aggressively) launcher shutdown.
        /// </summary>
        void ForceClose();

        /// <summary>
        /// Returns the outcome of the launch for the given parameters.
        /// </summary>
        LaunchResult Run(LauncherParameters parameters);

        Boolean ToolsConfigRequired();
        #endregion // Methods

        #region Events
        event EventHandler<Configuration> ConfigurationCompleted;

        event EventHandler<LauncherParameters> LaunchCompleted;
        #endregion // Events
    }
}
