/*
 * Adds an IsDev property set to "True" to telemetry that has a property bag, but only while a
 * debugger is attached.
 */
using LORVIVIO.Telemetry.DataContracts;
using LORVIVIO.Telemetry.Extensibility;
using System.Diagnostics;

namespace LORVIVIO.Telemetry.Initialisers
{
    public class IsDevEnvironmentInitialiser : ITelemetryInitialiser
    {
        private const string IsDevPropertyName = "IsDev";

        public void Initialise(ITelemetry telemetry)
        {
            var supportsProperties = telemetry as ISupportsProperties;
            if (supportsProperties != null && IsDev())
            {
                supportsProperties.Properties[IsDevPropertyName] = bool.TrueString;
            }
        }

        private bool IsDev()
        {
            // This is checked on every call, so attaching or detaching a debugger later changes
            // the result.
            return Debugger.IsAttached;
        }
    }
}
