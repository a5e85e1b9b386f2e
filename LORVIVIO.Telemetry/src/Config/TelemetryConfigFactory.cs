using System;
using System.IO;
using System.Reflection;

namespace LORVIVIO.Telemetry.Config
{
    /// <summary>
    /// Provides a mechanism for creating a <see cref="TelemetryConfig"/> instance.
    /// </summary>
    static class TelemetryConfigFactory
    {
        private const string TelemetryConfigSuffix = "Telemetry.config";

        /// <summary>
        /// Creates the <see cref="TelemetryConfig"/> and from file.
        /// </summary>
        /// <returns>The invariant <see cref="TelemetryConfig"/> config instance.</returns>
        /// <exception cref="FileNotFoundException">The 'TelemetryConfig' file cannot be located.</exception>
        internal static TelemetryConfig CreateTelemetryConfigFromAppFile()
        {
            // Tries the entry assembly's own config first, then plain Telemetry.config in the base
            // directory.
            string filepath = GetConfigFilePath();
            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException(
                    "Telemetry.config (or more specific entry DLL Telemetry.config) file doesn't exist. Either " +
                    "create/deploy this file with your  application or create an instance of the TelemetryConfig " +
                    "file and pass it into the  TelemetryClient's constructor.", filepath);
            }

            TelemetryConfig config = CreateTelemetryConfigFromFile(filepath);
            // Modules start only after the whole config is read, so they see every initialiser and
            // setting.
            InitialiseModules(config);

            return config;
        }

        private static string GetConfigFilePath()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;

            string telemetryConfigPath = GetEntryAssemblyConfig();
            if (string.IsNullOrEmpty(telemetryConfigPath))
            {
                telemetryConfigPath = Path.Combine(directory, TelemetryConfigSuffix);
            }

            return telemetryConfigPath;
        }

        private static string GetEntryAssemblyConfig()
        {
            string filepath = null;
            // Any failure here, such as an empty Location, falls back to the default file name and
            // does not throw.
            try
            {
                // Falls back to this library's own assembly when there is no managed entry
                // assembly.
                Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                string assemblyName = Path.GetFileNameWithoutExtension(entryAssembly.Location);
                var directory = AppDomain.CurrentDomain.BaseDirectory;

                // For example, App.exe gives "App.Telemetry.config" in the base directory.
                var telemetryConfigPath = Path.Combine(directory, assemblyName + "." + TelemetryConfigSuffix);
                if (File.Exists(telemetryConfigPath))
                {
                    filepath = telemetryConfigPath;
                }
            }
            catch (Exception)
            {
                filepath = null;
            }

            return filepath;
        }

        /// <summary>
        /// Creates a <see cref="TelemetryConfig"/> from the contents of the supplied file.
        /// </summary>
        /// <param name="filepath">The path to the configuration file.</param>
        /// <returns>The invariant <see cref="TelemetryConfig"/> config instance.</returns>
        private static TelemetryConfig CreateTelemetryConfigFromFile(string filepath)
        {
            using (TelemetryConfigReader config = TelemetryConfigReader.Create(filepath))
            {
                return config.ReadConfig();
            }
        }

        /// <summary>
        /// Calls the initialize method on each of the modules defined in the config.
        /// </summary>
        /// <param name="config">The telemetry configuration.</param>
        private static void InitialiseModules(TelemetryConfig config)
        {
            foreach (var module in config.Modules)
            {
                module.Initialise(config);
            }
        }
    }
}
