using System;
using System.IO;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Tools root directory tools configuration; used by Configuration Marshaller 
    /// to avoid tools config object creation.
    /// </summary>
    internal sealed class ToolsRootToolsConfig : IToolsConfig
    {
        #region Properties
        /// <summary>
        /// Tools root directory.
        /// </summary>
        public string ToolsRootDirectory { get; }

        /// <summary>
        /// Tools automation directory.
        /// </summary>
        public string ToolsAutomationDirectory { get; }

        /// <summary>
        /// Tools bin directory.
        /// </summary>
        public string ToolsBinDirectory { get; }

        /// <summary>
        /// Tools etc directory.
        /// </summary>
        public string ToolsConfigDirectory { get; }

        /// <summary>
        /// Tools logs directory.
        /// </summary>
        public string ToolsLogsDirectory { get; }

        /// <summary>
        /// Tools temporary directory.
        /// </summary>
        public string ToolsTempDirectory { get; }

        /// <summary>
        /// Tools lib directory.
        /// </summary>
        public string ToolsLibDirectory { get; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Internal constructor; configuration objects are always created through
        /// the Configuration object.
        /// </summary>
        /// <param name="toolsRootDirectory">Tools root directory.</param>
        internal ToolsRootToolsConfig(String toolsRootDirectory)
        {
            // Only null and non-existent roots are rejected; a relative path is stored as given,
            // not made full.
            if (null == toolsRootDirectory)
                throw (new ArgumentNullException("toolsRootDirectory"));
            if (!Directory.Exists(toolsRootDirectory))
                throw (new ArgumentException("The specified tools root directory doesn't exist."));

            this.ToolsRootDirectory = toolsRootDirectory;
            // Every subdirectory is derived from the root alone, so no config file is read; none
            // of them is checked for existence.
            this.ToolsAutomationDirectory = Path.Combine(this.ToolsRootDirectory, "automation");
            this.ToolsBinDirectory = Path.Combine(this.ToolsRootDirectory, "bin");
            this.ToolsConfigDirectory = Path.Combine(this.ToolsRootDirectory, "etc");
            this.ToolsTempDirectory = Path.Combine(this.ToolsRootDirectory, "tmp");
            this.ToolsLogsDirectory = Path.Combine(this.ToolsRootDirectory, "logs");
            this.ToolsLibDirectory = Path.Combine(this.ToolsRootDirectory, "lib");
        }
        #endregion // Constructor(s)
    }
}
