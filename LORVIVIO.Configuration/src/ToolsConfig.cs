using System;
using System.IO;

namespace LORVIVIO.Configuration
{

    /// <summary>
    /// Core tools configuration object.  This configuration object represents those tools
    /// configuration options that need to be determined before we can load the main 
    /// tools configuration options.  These are typically just filesystem parameters
    /// relating to the location of the tools.
    /// </summary>
    public sealed class ToolsConfig :
        IToolsConfig
    {
        #region Constants
        /// <summary>
        /// This name is looked for in the working directory and then in each parent directory.
        /// </summary>
        private const string ToolsConfigFilename = ".tools";
        /// <summary>
        /// The same key is used both in the .tools file line "RS_TOOLSROOT=path" and as the name of
        /// the environment variable.
        /// </summary>
        private const string ToolsRootKey = "RS_TOOLSROOT";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; defaulting to the current working directory.
        /// </summary>
        public ToolsConfig()
            : this(Directory.GetCurrentDirectory())
        {
        }

        /// <summary>
        /// Constructor; for explicit working directory.
        /// </summary>
        /// <param name="workingDirectory">Working directory.</param>
        public ToolsConfig(String workingDirectory)
        {
            if (null == workingDirectory)
                throw new ArgumentNullException("workingDirectory");

            // Search backwards in the current (our working directory) for our TOOLS
            // configuration file and extract the tools root directory from it.
            String toolsConfigFile = FindNearestToolsConfig(workingDirectory);
            if (!String.IsNullOrEmpty(toolsConfigFile))
            {
                // A .tools file that has no RS_TOOLSROOT line gives null, so the search falls
                // through to the environment variable.
                ToolsRootDirectory = GetToolsRootFromFilename(toolsConfigFile);
            }

            // Check to see if these exists an environment variable with the root in
            // so we can get it from there.
            if (ToolsRootDirectory == null)
            {
                // The environment is only consulted when no .tools entry was found, so a .tools
                // file found in a parent directory takes priority over the variable.
                ToolsRootDirectory = GetToolsRootFromEnvironment();
            }

            // If it's still null then fail
            if (ToolsRootDirectory == null)
            {
                String msg = "Unable to determine the tools root directory.\n";
                if (!String.IsNullOrEmpty(toolsConfigFile))
                {
                    msg += "Configuration file at " + toolsConfigFile + " doesn't contain an entry for it and the RS_TOOLSROOT doesn't exist.";
                }
                else
                {
                    msg += "Unable to find a .tools file and the RS_TOOLSROOT doesn't exist.";
                }
                throw new NotSupportedException(msg);
            }

            // Platform independent directories.
            ToolsAutomationDirectory = Path.Combine(ToolsRootDirectory, "automation");
            ToolsBinDirectory = Path.Combine(ToolsRootDirectory, "bin");
            ToolsConfigDirectory = Path.Combine(ToolsRootDirectory, "etc");
            ToolsTempDirectory = Path.Combine(ToolsRootDirectory, "tmp");
            ToolsLogsDirectory = Path.Combine(ToolsRootDirectory, "logs");
            ToolsLibDirectory = Path.Combine(ToolsRootDirectory, "lib");
        }
        #endregion // Constructor(s)

        #region Properties
        public String ToolsRootDirectory
        {
            get;
            private set;
        }

        public String ToolsAutomationDirectory
        {
            get;
            private set;
        }

        public String ToolsBinDirectory
        {
            get;
            private set;
        }

        public String ToolsConfigDirectory
        {
            get;
            private set;
        }

        public String ToolsLogsDirectory
        {
            get;
            private set;
        }

        public String ToolsTempDirectory
        {
            get;
            private set;
        }

        public String ToolsLibDirectory
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Private Methods
        /// <summary>
        /// Recurse backwards to find the correct .tools file from the relative directory.
        /// </summary>
        /// <param name="workingDirectory">Working directory.</param>
        /// <returns>Filename of configuration file, null if not found.</returns>
        private String FindNearestToolsConfig(String workingDirectory)
        {
            String currentDirectory = Path.GetFullPath(workingDirectory);
            String configToCheck = Path.Combine(currentDirectory, ToolsConfigFilename);

            // Check if config file exists at current level
            if (File.Exists(configToCheck))
            {
                return configToCheck;
            }

            // See if we hit the root and return nothing
            string currentDrive = Path.GetPathRoot(currentDirectory);
            // GetDirectoryName returns null at a root; falling back to the current directory keeps
            // the comparison below from failing.
            string upOneLevelDirectory = Path.GetDirectoryName(currentDirectory) ?? currentDirectory;
            // The search stops when the parent equals the drive root, so a .tools file sitting
            // directly in the drive root is never checked unless the search starts there.
            if (String.Equals(upOneLevelDirectory, currentDrive))
            {
                return null;
            }

            // Look up one more level
            return FindNearestToolsConfig(upOneLevelDirectory);
        }

        /// <summary>
        /// Get Tools root from configuration filename.
        /// </summary>
        private String GetToolsRootFromFilename(String configurationFilename)
        {
            using (FileStream toolsFile = File.OpenRead(configurationFilename))
            {
                using (StreamReader toolsReader = new StreamReader(toolsFile))
                {
                    String line;
                    while (null != (line = toolsReader.ReadLine()))
                    {
                        // Splitting on '=' makes a value that itself contains '=' give more than
                        // two parts, so that line is skipped; for example "A=b=c" splits into
                        // three.
                        String[] vals = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (2 != vals.Length)
                        {
                            System.Diagnostics.Debug.Fail("Malformed TOOLS file line. Ignoring.");
                            continue;
                        }

                        // The key match is case-sensitive and whitespace isn't trimmed, so "
                        // RS_TOOLSROOT" doesn't match; the first matching line wins.
                        if (ToolsConfig.ToolsRootKey.Equals(vals[0]))
                        {
                            return (vals[1]);
                        }
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// Get Tools root from Environment.
        /// </summary>
        private String GetToolsRootFromEnvironment()
        {
            return Environment.GetEnvironmentVariable(ToolsRootKey);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Configuration namespace
