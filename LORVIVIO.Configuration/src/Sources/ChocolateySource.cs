/*
 * Describes an application installed through Chocolatey by an executable path and a package name,
 * both required non-null.
 */
using System;
namespace LORVIVIO.Configuration.Sources
{
    public class ChocolateySource : IApplicationSource
    {
        /// <summary>
        /// Kind name as a compile-time constant; IApplicationSource does not require it.
        /// </summary>
        public const string Name = "Chocolatey";

        public ChocolateySource(string executablePath, string packageName)
        {
            // Only null is rejected, so empty or whitespace strings pass, unlike ToolsBinSource.
            if (executablePath is null)
            {
                throw new ArgumentNullException(nameof(executablePath));
            }
            if (packageName is null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }
            ExecutablePath = executablePath;
            PackageName = packageName;
        }
        /// <summary>
        /// The path to the executable
        /// </summary>
        public string ExecutablePath { get; }

        /// <summary>
        /// The package name
        /// </summary>
        public string PackageName { get; }
    }
}
