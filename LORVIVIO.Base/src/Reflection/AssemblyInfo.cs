using System;
using System.Linq;
using System.Reflection;

namespace LORVIVIO.Base.Reflection
{
    /// <summary>
    /// Reads the descriptive attributes of an assembly.
    /// </summary>
    public static class AssemblyInfo
    {
        #region Constants
        /// <summary>
        /// Key of the AssemblyMetadata attribute that holds the help link.
        /// </summary>
        private const String HelpLinkMetadataKey = "HelpLink";
        #endregion // Constants

        #region Public Static Methods
        /// <summary>
        /// The informational version, else the file version, else the assembly version.
        /// </summary>
        public static String GetVersion(Assembly assembly)
        {
            AssemblyInformationalVersionAttribute informational = GetAttribute<AssemblyInformationalVersionAttribute>(assembly);
            if (informational != null && !String.IsNullOrWhiteSpace(informational.InformationalVersion))
                return informational.InformationalVersion;

            AssemblyFileVersionAttribute fileVersion = GetAttribute<AssemblyFileVersionAttribute>(assembly);
            if (fileVersion != null && !String.IsNullOrWhiteSpace(fileVersion.Version))
                return fileVersion.Version;

            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The product name (AssemblyProduct), or the default when there is none.
        /// </summary>
        public static String GetProductName(Assembly assembly, String defaultValue)
        {
            AssemblyProductAttribute product = GetAttribute<AssemblyProductAttribute>(assembly);
            return (product != null && !String.IsNullOrWhiteSpace(product.Product)) ? product.Product : defaultValue;
        }

        /// <summary>
        /// The build configuration (AssemblyConfiguration), or the default when there is none.
        /// </summary>
        public static String GetConfiguration(Assembly assembly, String defaultValue)
        {
            AssemblyConfigurationAttribute configuration = GetAttribute<AssemblyConfigurationAttribute>(assembly);
            return (configuration != null && !String.IsNullOrWhiteSpace(configuration.Configuration)) ? configuration.Configuration : defaultValue;
        }

        /// <summary>
        /// The platform the assembly runs as: "x86" or "x64" (an AnyCPU assembly runs as the process does).
        /// </summary>
        public static String GetEdition(Assembly assembly)
        {
            switch (assembly.GetName().ProcessorArchitecture)
            {
                case ProcessorArchitecture.X86:
                    return "x86";
                case ProcessorArchitecture.Amd64:
                    return "x64";
                case ProcessorArchitecture.IA64:
                    return "ia64";
                case ProcessorArchitecture.Arm:
                    return "arm";
                default:
                    return Environment.Is64BitProcess ? "x64" : "x86";
            }
        }

        /// <summary>
        /// The help link: the AssemblyMetadata("HelpLink", ...) value; null when there is none.
        /// </summary>
        public static String GetHelpLink(Assembly assembly)
        {
            AssemblyMetadataAttribute helpLink = assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
                .OfType<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => String.Equals(a.Key, HelpLinkMetadataKey, StringComparison.OrdinalIgnoreCase));
            return helpLink?.Value;
        }
        #endregion // Public Static Methods

        #region Private Static Methods
        /// <summary>
        /// The first attribute of the type on the assembly; null when there is none.
        /// </summary>
        private static T GetAttribute<T>(Assembly assembly) where T : Attribute
        {
            return assembly.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
        #endregion // Private Static Methods
    }
}
