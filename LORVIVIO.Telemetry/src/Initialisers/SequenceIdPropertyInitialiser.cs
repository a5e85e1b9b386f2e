using System.Threading;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Initialisers
{
    /// <summary>
    /// Provides the mechanism to set the sequence id property in a telemetry object.
    /// </summary>
    public sealed class SequenceIdPropertyInitialiser : ITelemetryInitialiser
    {
        /// <summary>
        /// The first assigned value is 1, because Increment returns the new value.
        /// </summary>
        private long _sequenceId;

        /// <summary>
        /// Processes the provided telemetry object and adds a sequence id.
        /// </summary>
        /// <param name="telemetry">The telemetry object to process.</param>
        public void Initialise(ITelemetry telemetry)
        {
            // 0 means "unassigned", so a preset id is kept. Interlocked keeps ids unique across
            // threads.
            if (telemetry.SequenceId == 0)
            {
                telemetry.SequenceId = Interlocked.Increment(ref _sequenceId);
            }
        }
    }
}
