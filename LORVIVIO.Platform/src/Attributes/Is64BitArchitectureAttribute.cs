using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Determines whether or not a platform is 64-bit
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class Is64BitArchitectureAttribute : Attribute
    {
        /// <summary>
        /// Constructor taking a boolean as the single argument
        /// </summary>
        /// <param name="is64Bit"></param>
        public Is64BitArchitectureAttribute(bool is64Bit)
        {
            // Only one of these is allowed on each field, and it is not inherited.
            Is64BitArchitecture = is64Bit;
        }

        /// <summary>
        /// Is this platform 64-bit?
        /// </summary>
        public bool Is64BitArchitecture { get; private set; }
    }
}
