using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace LORVIVIO.TechArt.Launcher.Database
{
    /// <summary>
    /// One launcher session as stored in the Sessions collection: what was launched, by whom and
    /// how, how it ended, the machine it ran on and the compressed log and crash files.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class DbSessionInfo
    {
        #region Properties
        public string AppName { get; set; }

        public bool AppExitedCleanly { get; set; }

        public bool AppStartupSuccessful { get; set; }

        public bool Automation { get; set; }

        /// <summary>
        /// Compressed crash files keyed by file name ("." replaced by "-"); null when there was no crash.
        /// </summary>
        public Dictionary<String, Byte[]> CrashFiles { get; set; }

        public DateTime LauncherBuildTime { get; set; }

        public string LauncherCommandLine { get; set; }

        public string LauncherVersion { get; set; }

        public string MajorVersion { get; set; }

        public string MinorVersion { get; set; }

        public string Profile { get; set; }

        public string Studio { get; set; }

        public DbSystemInfo System { get; set; }

        public DateTime TimeLaunchCompleted { get; set; }

        public DateTime TimeLaunched { get; set; }

        public DateTime TimeSessionEnded { get; set; }

        public DateTime TimeStamp { get; set; }

        public DbToolsInfo ToolsVersionLatest { get; set; }

        public DbToolsInfo ToolsVersionLocal { get; set; }

        /// <summary>
        /// The compressed launcher log.
        /// </summary>
        public Byte[] ULog { get; set; }

        public string UserName { get; set; }
        #endregion
    }

} // End of namespace
