/*
 * Builds telemetry clients that share a compartment key, a service address and a common set of
 * core initialisers, and differ only in how the application context is filled. Each client gets
 * its own freshly created config: core initialisers are added first, then one application-context
 * initialiser. That initialiser reads a passed assembly in one case and uses
 * ApplicationContextInitialiser in the other.
 */
using System;
using System.Reflection;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Telemetry;
using LORVIVIO.Telemetry;
using LORVIVIO.Telemetry.Initialisers;
using LORVIVIO.TechArt.Telemetry.Initialisers;

namespace LORVIVIO.TechArt.Telemetry
{
    public static class TelemetryClientFactory
    {
        public const string COMPARTMENT_KEY = "techart";
        public const string SERVICE_ADDRESS = "https://telemetry-host.example:9200";

        public static TelemetryClient Create3DsMaxAppTelemetryClient(Assembly assembly, IConfig config)
        {
            TelemetryConfig telemetryConfig = CreateTelemetryConfig();
            AddCoreInitialisers(telemetryConfig, config);
            // The assembly's name and version are read once here, so they stay fixed for this
            // client's lifetime.
            telemetryConfig.AddInitialiser(new ExecutingAssemblyContextInitialiser(assembly));

            return new TelemetryClient(telemetryConfig);
        }

        public static TelemetryClient CreateStandaloneAppTelemetryClient(IConfig config)
        {
            TelemetryConfig telemetryConfig = CreateTelemetryConfig();
            AddCoreInitialisers(telemetryConfig, config);
            telemetryConfig.AddInitialiser(new ApplicationContextInitialiser());

            return new TelemetryClient(telemetryConfig);
        }

        /// <summary>
        /// Only ToolsConfigurationInitialiser receives the caller's config; both factory methods
        /// add this same list.
        /// </summary>
        private static void AddCoreInitialisers(TelemetryConfig telemetryConfig, IConfig config)
        {
            telemetryConfig.AddInitialiser(new SequenceIdPropertyInitialiser());
            telemetryConfig.AddInitialiser(new DeviceContextInitialiser());
            telemetryConfig.AddInitialiser(new IsDevEnvironmentInitialiser());
            telemetryConfig.AddInitialiser(new LocationContextInitialiser());
            telemetryConfig.AddInitialiser(new SessionContextInitialiser());
            telemetryConfig.AddInitialiser(new UserContextInitialiser());
            telemetryConfig.AddInitialiser(new ToolsConfigurationInitialiser(config));
            telemetryConfig.AddInitialiser(new ToolsPackageInitialiser(false));
        }

        /// <summary>
        /// A new config on each call keeps initialiser lists separate between clients created by
        /// the two methods.
        /// </summary>
        private static TelemetryConfig CreateTelemetryConfig()
        {
            return new TelemetryConfig()
            {
                CompartmentKey = COMPARTMENT_KEY,
                ServiceAddress = new Uri(SERVICE_ADDRESS)
            };
        }
    }
}
