using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Registry key of an enum field (an application version's install key); one per registry
    /// view, so a field may carry one for 32-bit and one for 64-bit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class RegistryKeyAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Key path below the hive (e.g. @"Software\Vendor\App\1.0").</param>
        /// <param name="is64Bit">True for the 64-bit registry view.</param>
        public RegistryKeyAttribute(String key, bool is64Bit)
        {
            this.Key = key;
            this.Is64Bit = is64Bit;
        }

        /// <summary>
        /// Key path below the hive, as given to the constructor.
        /// </summary>
        public String Key { get; private set; }

        /// <summary>
        /// True when the key is read through the 64-bit registry view.
        /// </summary>
        public bool Is64Bit { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
