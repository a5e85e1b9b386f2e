namespace LORVIVIO.Editor.Telemetry
{
    using LORVIVIO.Configuration;
    using LORVIVIO.Telemetry;

    /// <summary>
    /// Telemetry client factory methods.
    /// </summary>
    public static class TelemetryClientFactory
    {
        #region Public Static Methods
        /// <summary>
        /// Creates a default application telemetry client.
        /// </summary>
        /// <param name="config">
        /// <see cref="IConfig" /> to configure telemetry client.
        /// </param>
        /// <returns>
        /// New default application <see cref="TelemetryClient" /> object.
        /// </returns>
        public static TelemetryClient CreateDefaultApplicationClient(IConfig config)
        {
            // Same as the two argument overload with the application marked as not packaged.
            return TelemetryClientFactory.CreateDefaultApplicationClient(config, false);
        }

        /// <summary>
        /// Creates a default application telemetry client.
        /// </summary>
        /// <param name="config">
        /// <see cref="IConfig" /> to configure telemetry client.
        /// </param>
        /// <param name="isPackagedApplication">
        /// Indicates whether the application is being run from a package.
        /// </param>
        /// <returns>
        /// New default application <see cref="TelemetryClient" /> object.
        /// </returns>
        public static TelemetryClient CreateDefaultApplicationClient(IConfig config, bool isPackagedApplication)
        {
            // Initialisers are added in order, so the tools configuration properties are stamped
            // before the package flag.
            TelemetryClient client = new TelemetryClient();
            client.Config.AddInitialiser(
                new ToolsConfigurationInitialiser(config));
            client.Config.AddInitialiser(
                new ToolsPackageInitialiser(isPackagedApplication));

            return client;
        }

        /// <summary>
        /// Creates a default application telemetry client.
        /// </summary>
        /// <param name="branch">
        /// <see cref="IBranch" /> to configure telemetry client.
        /// </param>
        /// <returns>
        /// New default application <see cref="TelemetryClient" /> object.
        /// </returns>
        public static TelemetryClient CreateDefaultApplicationClient(IBranch branch)
        {
            // Uses branch.Project.Config, so branch must not be null here even though the
            // initialiser checks it later.
            return TelemetryClientFactory.CreateDefaultApplicationClient(branch, false);
        }

        /// <summary>
        /// Creates a default application telemetry client.
        /// </summary>
        /// <param name="branch">
        /// <see cref="IBranch" /> to configure telemetry client.
        /// </param>
        /// <param name="isPackagedApplication">
        /// Indicates whether the application is being run from a package.
        /// </param>
        /// <returns>
        /// New default application <see cref="TelemetryClient" /> object.
        /// </returns>
        public static TelemetryClient CreateDefaultApplicationClient(IBranch branch, bool isPackagedApplication)
        {
            // This client already carries a ToolsPackageInitialiser with the value false; the one
            // added below runs after it and overwrites IsPackaged with the given value.
            TelemetryClient client = CreateDefaultApplicationClient(branch.Project.Config);

            // Adds project, core project and branch names on top of the tools configuration
            // properties.
            client.Config.AddInitialiser(
                new GameProjectConfigurationInitialiser(branch));
            client.Config.AddInitialiser(
                new ToolsPackageInitialiser(isPackagedApplication));

            return (client);
        }
        #endregion // Public Static Methods
    } // TelemetryClientFactory
} // LORVIVIO.Editor.Telemetry
