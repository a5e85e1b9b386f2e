using System;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// Provides a telemetry initialiser which identifies the session id.
    /// The value stays the same for the lifetime of this initialiser instance.
    /// </summary>
    public sealed class SessionContextInitialiser : ITelemetryInitialiser
    {
        /// <summary>
        /// One id per initialiser instance, so every item from one config shares it; a new instance
        /// starts a new session.
        /// </summary>
        private readonly string _sessionId = Guid.NewGuid().ToString();

        /// <summary>
        /// Processes the provided telemetry instance which will contains the session Id context property.
        /// </summary>
        /// <param name="telemetry">The telemetry instance to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            // Existing session ids are kept.
            if (telemetry.Context.Session.Id == null)
            {
                telemetry.Context.Session.Id = _sessionId;
            }
        }
    }
}
