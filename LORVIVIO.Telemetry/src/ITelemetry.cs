/*
 * Telemetry item carrying a context, a settable sequence number and a timestamp.
 */
using LORVIVIO.Telemetry.DataContracts.Context;
using System;

namespace LORVIVIO.Telemetry
{
    public interface ITelemetry
    {
        TelemetryContext Context { get; }

        long SequenceId { get; set; }

        DateTime Timestamp { get; set; }
    }
}
