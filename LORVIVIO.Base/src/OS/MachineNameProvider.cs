using System;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Simple implementation of a machine name provider.
    /// </summary>
    public sealed class MachineNameProvider : IMachineNameProvider
    {
        /// <summary>
        /// Gets a unique identifier for this machine
        /// </summary>
        public string MachineName
        {
            // The value is read from the environment on every access, never cached.
            get { return Environment.MachineName; }
        }
    }
}
