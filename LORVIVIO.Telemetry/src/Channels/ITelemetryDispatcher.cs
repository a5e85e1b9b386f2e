/*
 * Contract for sending one batch of telemetry messages asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LORVIVIO.Telemetry.Channels
{
    public interface ITelemetryDispatcher
    {
        Task SendAsync(IList<ITelemetry> messages);
    }
}
