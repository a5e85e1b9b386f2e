using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Utilities
{
    /// <summary>
    /// Helpers for the tools' log files.
    /// </summary>
    public static class LoggingUtilities
    {
        /// <summary>
        /// Opens the log files that exist in the universal log viewer of the tools' bin folder;
        /// null when none of the files exist, else the viewer process.
        /// </summary>
        public static Process ShowInUniversalLogViewer(IConfig config, String[] logFilePaths)
        {
            String[] existing = (logFilePaths ?? new String[0]).Where(File.Exists).ToArray();
            if (existing.Length == 0)
            {
                return null;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(config.ToolsBinDirectory, "UniversalLogViewer", "UniversalLogViewer.exe"),
                Arguments = String.Join(" ", existing.Select(path => "\"" + path + "\"")),
                UseShellExecute = false,
            };
            return Process.Start(startInfo);
        }
    }
}
