/*
 * Fills in a telemetry item's application id and version from an assembly's name and version,
 * taking each value only when the item has none set yet.
 */
using System;
using System.Linq;
using System.Reflection;
using LORVIVIO.Telemetry;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.TechArt.Telemetry.Initialisers
{
    public sealed class ExecutingAssemblyContextInitialiser : ITelemetryInitialiser
    {
        private readonly string _applicationId;
        private readonly string _applicationVersion;

        public ExecutingAssemblyContextInitialiser(Assembly assembly)
        {
            AssemblyName assemblyName = assembly.GetName();
            // Keeps only the last dot-separated segment, so "Studio.Tools.Exporter" gives
            // "Exporter", and a name without dots is kept whole.
            _applicationId = assemblyName.Name.Split('.').Last();
            _applicationVersion = assemblyName.Version.ToString();
        }

        public void Initialise(ITelemetry telemetry)
        {
            // A value already set on the item is left as it is.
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
