using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Interop.Incredibuild.BuildConsole
{
    /// <summary>
    /// Build Console.
    /// </summary>
    public static class BuildConsole
    {
        /// <summary>
        /// Return whether the BuildConsole is already active.
        /// </summary>
        /// <returns></returns>
        public static bool IsBuildRunning()
        {
            // Matches any running process whose name equals the console executable's name without
            // extension, not only one started by this code.
            return (Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(Incredibuild.BuildConsoleExecutablePath)).Any());
        }
    }

} // LORVIVIO.Interop.Incredibuild.BuildConsole namespace
