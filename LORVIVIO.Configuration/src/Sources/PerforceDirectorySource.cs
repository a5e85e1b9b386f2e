using System;

namespace LORVIVIO.Configuration.Sources
{
    /// <summary>
    /// The Application Source containing the Perforce Executable and the sync directory
    /// </summary>
    public class PerforceDirectorySource : IApplicationSource
    {
        public const string Name = "PerforceDirectory";

        /// <summary>
        /// The path to the executable
        /// </summary>
        public string ExecutablePath { get; }

        /// <summary>
        /// The perforce directory that needs to be synced
        /// </summary>
        public string SyncDirectory { get; }

        /// <summary>
        /// Both values must be non-blank; null, empty and whitespace-only strings throw
        /// ArgumentException rather than ArgumentNullException.
        /// </summary>
        public PerforceDirectorySource(string executablePath, string syncDirectory)
        {
            if (String.IsNullOrWhiteSpace(executablePath))
            {
                throw new ArgumentException("Path must be defined", nameof(executablePath));
            }
            if (String.IsNullOrWhiteSpace(syncDirectory))
            {
                throw new ArgumentException("Directory must be defined", nameof(syncDirectory));
            }
            ExecutablePath = executablePath;
            SyncDirectory = syncDirectory;
        }
    }
}
