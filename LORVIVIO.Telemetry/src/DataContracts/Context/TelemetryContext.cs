using System;
using Nest;

namespace LORVIVIO.Telemetry.DataContracts.Context
{
    /// <summary>
    /// Provides a container for storing context about the state of the Telemetry system at the time a telemetry data is created.
    /// </summary>
    public sealed class TelemetryContext
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="TelemetryContext"/> class.
        /// </summary>
        public TelemetryContext()
        {
            // Every sub-context is created here and the getters are read-only, so CopyFrom can
            // call into them without null checks.
            Application = new ApplicationContext();
            Device = new DeviceContext();
            Location = new LocationContext();
            Session = new SessionContext();
            User = new UserContext();
        }

        /// <summary>
        /// Gets the <see cref="ApplicationContext"/> object which provides information about the application running on the device.
        /// </summary>
        public ApplicationContext Application { get; }

        /// <summary>
        /// Gets or sets the compartment key.
        /// </summary>
        [Text(Ignore = true)]
        public string CompartmentKey { get; set; }

        /// <summary>
        /// Gets the <see cref="DeviceContext"/> object which provides information about the device running the Telemetry application.
        /// </summary>
        public DeviceContext Device { get; }

        /// <summary>
        /// Gets the <see cref="LocationContext"/> object which provides information about the location of the device running the
        /// Telemetry application.
        /// </summary>
        public LocationContext Location { get; }

        /// <summary>
        /// Gets or sets the address of the Maui Monitoring server.
        /// </summary>
        [Text(Ignore = true)]
        public Uri ServiceAddress { get; set; }

        /// <summary>
        /// Gets the <see cref="SessionContext"/> object which provides information about the session the Telemetry client
        /// is running in.
        /// </summary>
        public SessionContext Session { get; }

        /// <summary>
        /// Gets the <see cref="UserContext"/> object which provides information about the user of the Telemetry application.
        /// </summary>
        public UserContext User { get; }

        /// <summary>
        /// Top-level values are filled only when null, then each sub-context applies the same
        /// null-only rule.
        /// </summary>
        internal void CopyFrom(TelemetryContext context)
        {
            if (CompartmentKey == null)
            {
                CompartmentKey = context.CompartmentKey;
            }

            if (ServiceAddress == null)
            {
                ServiceAddress = context.ServiceAddress;
            }

            Application.CopyFrom(context.Application);
            Device.CopyFrom(context.Device);
            Location.CopyFrom(context.Location);
            Session.CopyFrom(context.Session);
            User.CopyFrom(context.User);
        }
    }
}
