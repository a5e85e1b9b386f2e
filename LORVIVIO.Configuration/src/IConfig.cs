namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Base.Logging;

    /// <summary>
    /// 
    /// </summary>
    /// This interface describes the basic configuration data that is required in 
    /// order to actually perform asset building.  This separates out the actual
    /// tools configuration and build configuration (linking to multiple projects).
    /// 
    public interface IConfig : ICanImportEnvironment, IHasEnvironment
    {
        #region Properties
        
        /// <summary>
        /// Configuration version.
        /// </summary>
        int ConfigVersion { get; }
        
        /// <summary>
        /// Tools root directory (e.g. x:/wildwest/tools).
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsRootDirectory { get; }
        
        /// <summary>
        /// Tools root automation subdirectory. (automation folder under tools root)
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsAutomationDirectory { get; }
        
        /// <summary>
        /// Tools root bin subdirectory. (bin folder under tools root)
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsBinDirectory { get; }

        /// <summary>
        /// Tools lib .NET assemblies (lib folder under tools root).
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsLibDirectory { get; }

        /// <summary>
        /// Tools root config subdirectory. (config folder under tools root)
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsConfigDirectory { get; }
        
        /// <summary>
        /// Tools root log subdirectory. (logs folder under tools root)
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsLogsDirectory { get; }

        /// <summary>
        /// Tools root temp subdirectory. (temp folder under tools root)
        /// Always lowercased with forward slashes.
        /// </summary>
        string ToolsTempDirectory { get; }

        /// <summary>
        /// Full path to installer
        /// </summary>
        string ToolsInstaller { get; }

        /// <summary>
        /// Full path to a express installer. (if possible)
        /// </summary>
        string ToolsQuickInstaller { get; }

        /// <summary>
        /// 
        /// </summary>
        IProjectCore Project { get; }

        /// <summary>
        /// 
        /// </summary>
        IEnumerable<IProjectCore> Projects { get; }

        /// <summary>
        /// 
        /// </summary>
        IStudio CurrentStudio { get; }

        /// <summary>
        /// 
        /// </summary>
        IEnumerable<IStudio> Studios { get; }

        /// <summary>
        /// 
        /// </summary>
        IToolsBranch CurrentToolsBranch { get; }

        /// <summary>
        /// The name of the tools branch to use when the end user wants to go to the default branch.
        /// </summary>
        string DefaultEndUserToolsBranch { get; }

        /// <summary>
        /// 
        /// </summary>
        IEnumerable<IToolsBranch> ToolsBranches { get; }

        /// <summary>
        /// Date/time that tools were initially installed.
        /// </summary>
        DateTime InstallTime { get; }
        
        /// <summary>
        /// Running user e-mail address and domain name / username.
        /// </summary>
        string Username { get; }
            
        /// <summary>
        /// Running host name with which to associate with the installation.
        /// </summary>
        String HostName { get; }

        /// <summary>
        /// Running user e-mail address.
        /// </summary>
        string EmailAddress { get; }

        /// <summary>
        /// True when running from the automation machine. (cruise control machine)
        /// </summary>
        bool IsAutomationMachine { get; }

        /// <summary>
        /// True if version control is enabled.
        /// </summary>
        bool VersionControlEnabled { get; }

        /// <summary>
        /// 
        /// </summary>
        IVersionControlSettings VersionControlSettings { get; }

        /// <summary>
        /// 
        /// </summary>
        IToolsVersion Version { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        IDictionary<string, IBranch> DetermineBranchForFilenames(IEnumerable<string> filenames);

        /// <summary>
        /// Reload the configuration file again from disk updating all project/branch details
        /// </summary>
        void Reload(ILog log);
        #endregion // Methods
    } // IConfig
} // LORVIVIO.Configuration
