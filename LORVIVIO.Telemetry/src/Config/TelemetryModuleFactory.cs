using System;
using LORVIVIO.Telemetry.Extensibility;

namespace LORVIVIO.Telemetry.Config
{
    /// <summary>
    /// A factory which creates Telemetry modules with a given type.
    /// </summary>
    class TelemetryModuleFactory
    {
        /// <summary>
        /// Creates the telemetry module with the provided type.
        /// </summary>
        /// <param name="moduleType">The name of the module type to create.</param>
        /// <returns>The <see cref="ITelemetryModule"/> instance.</returns>
        /// <exception cref="ArgumentNullException">The supplied module type is null.</exception>
        /// <exception cref="ArgumentException">The supplied type cannot be found or is not of the valid interface type.</exception>
        internal ITelemetryModule CreateModule(string moduleType)
        {
            if (moduleType == null)
            {
                throw new ArgumentNullException("moduleType");
            }

            // Type.GetType needs an assembly-qualified name unless the type is in the calling
            // assembly or mscorlib.
            Type type = Type.GetType(moduleType);
            if (type == null)
            {
                throw new ArgumentException("Unable to resolve the supplied type: " + moduleType + ".", "moduleType");
            }

            if (!typeof(ITelemetryModule).IsAssignableFrom(type))
            {
                throw new ArgumentException(
                    "The supplied type doesn't implement the " + nameof(ITelemetryModule) + " interface.", nameof(moduleType));
            }

            // Needs a public parameterless constructor, or Activator throws.
            return Activator.CreateInstance(type) as ITelemetryModule;
        }
    }
}
