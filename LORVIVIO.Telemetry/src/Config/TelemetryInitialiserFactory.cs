using System;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Config
{
    /// <summary>
    /// A factory which creates Telemetry initialise with a given type.
    /// </summary>
    class TelemetryInitialiserFactory
    {
        /// <summary>
        /// Creates the telemetry initialiser with the provided type.
        /// </summary>
        /// <param name="initialiserType">The name of the initialiser type to create.</param>
        /// <returns>The <see cref="ITelemetryInitialiser"/> instance.</returns>
        /// <exception cref="ArgumentNullException">The supplied initialiser type is null.</exception>
        /// <exception cref="ArgumentException">The supplied type cannot be found or is not of the valid interface type.</exception>
        internal ITelemetryInitialiser CreateInitialiser(string initialiserType)
        {
            // A Type attribute that is missing in the config arrives here as null.
            if (initialiserType == null)
            {
                throw new ArgumentNullException("initialiserType");
            }

            // Needs an assembly-qualified name for types outside this assembly, or the result is
            // null.
            Type type = Type.GetType(initialiserType);
            if (type == null)
            {
                throw new ArgumentException("Unable to resolve the supplied type: " + initialiserType + ".", "initialiserType");
            }

            if (!typeof(ITelemetryInitialiser).IsAssignableFrom(type))
            {
                throw new ArgumentException(
                    "The supplied type doesn't implement the " + nameof(ITelemetryInitialiser) + " interface.", nameof(initialiserType));
            }

            // The type needs a public parameterless constructor, or Activator throws.
            return Activator.CreateInstance(type) as ITelemetryInitialiser;
        }
    }
}
