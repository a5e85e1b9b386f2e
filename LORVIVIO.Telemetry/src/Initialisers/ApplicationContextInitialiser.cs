using LORVIVIO.Telemetry.DataContracts;
using LORVIVIO.Telemetry.Extensibility;
using System;
using System.Reflection;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// An initializer that sets <see cref="ApplicationContext"/>.
    /// </summary>
    public sealed class ApplicationContextInitialiser : ITelemetryInitialiser
    {
        private readonly string _applicationId;
        private readonly string _applicationVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationContextInitialiser"/> class.
        /// </summary>
        public ApplicationContextInitialiser()
        {
            // GetEntryAssembly can be null when hosted from unmanaged code, and then this
            // constructor throws.
            AssemblyName applicationName = Assembly.GetEntryAssembly().GetName();
            _applicationId = applicationName.Name;
            // Worked out once, so every item carries the same id and version for this instance.
            _applicationVersion = applicationName.Version.ToString();
        }

        /// <summary>
        /// Processes the provided telemetry instance which will set any <see cref="ApplicationContext"/> member values which
        /// are yet to set.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            if (telemetry.Context.Application.Id == null)
            {
                telemetry.Context.Application.Id = _applicationId;
            }

            if (telemetry.Context.Application.Version == null)
            {
                telemetry.Context.Application.Version = _applicationVersion;
            }
        }
    }
}
