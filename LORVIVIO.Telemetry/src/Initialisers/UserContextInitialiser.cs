using System;
using LORVIVIO.Telemetry.Extensibility;
using LORVIVIO.Telemetry.DataContracts;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// Provides a initialiser which will set any <see cref="UserContext"/> member values which
    /// are yet to set.
    /// </summary>
    public sealed class UserContextInitialiser : ITelemetryInitialiser
    {
        /// <summary>
        /// Processes the provided telemetry instance which will set any <see cref="UserContext"/> member values which
        /// are yet to set.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            // Fills only a null id; Environment.UserName is the account the process runs under.
            if (telemetry.Context.User.Id == null)
            {
                telemetry.Context.User.Id = Environment.UserName;
            }
        }
    }
}
