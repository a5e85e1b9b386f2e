namespace LORVIVIO.Configuration
{
    using System.Collections.Generic;
    using System.Net.Mail;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Platform;

    /// <summary>
    /// 
    /// </summary>
    public interface IProject : ICanImportEnvironment, IHasEnvironment
    {
        #region Properties

        /// <summary>
        /// Project name tag.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Friendly project name.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// Full path to the root code directory.
        /// </summary>
        string RootDirectory { get; }

        /// <summary>
        /// Full filename of the project configuration to.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// Directory to .xml files relevant to the automated reporting systems. (automation/data sub dir)
        /// </summary>
        string AutomationDataDirectory { get; }

        /// <summary>
        /// Directory that local tools data is saved under (cache subdir in root dir).
        /// </summary>
        string CacheDirectory { get; }

        /// <summary>
        /// Project vault root directory.
        /// </summary>
        string VaultDirectory { get; }

        /// <summary>
        /// true if this project has any levels attached to it, false otherwise.
        /// </summary>
        bool HasLevels { get; }
        #endregion // Properties
        #region Controller properties

        /// <summary>
        /// 
        /// </summary>
        IConfig Config { get; }

        /// <summary>
        /// 
        /// </summary>
        IForceFlags ForceFlags { get; }

        /// <summary>
        /// The asset prefix for this project. 
        /// </summary>
        IAssetPrefix AssetPrefix { get; }

        /// <summary>
        /// Gets a collection of mail addresses that relate to the tools in this project. All
        /// tools emails can be found with getToolsEmailAddresses, additionally tools admin emails can be found
        /// with getAdminEmailAddresses
        /// </summary>
        IEnumerable<MailAddress> ToolsEmailAddresses { get; }

        /// <summary>
        /// Gets a dictionary of branch objects associated with this project.
        /// </summary>
        IDictionary<string, IBranch> Branches { get; }

        /// <summary>
        /// Gets the project's default branch (null when none is set).
        /// </summary>
        IBranch DefaultBranch { get; }

        /// <summary>
        /// Gets a dictionary of Label objects associated with this project.
        /// </summary>
        IDictionary<Label, string> Labels { get; }

        /// <summary>
        /// Gets a dictionary that maps a given platform (string) to either true or false for if the platform
        /// is valid on this config.  It will also always contain a default mapping.
        /// </summary>
        IDictionary<Platform, bool> DefaultPlatforms { get; }
        #endregion // Controller properties

        #region Methods

        /// <summary>
        /// Determines if a given path is considered a rooted path (i.e root.src or root.assets).
        /// If it is rooted true will be returned else false. If the path is rooted, prefix will
        /// be filled in with the rooted path prefix
        /// </summary>
        bool IsRootedPath(string path, out string prefix);

        /// <summary>
        /// Reload the configuration file again from disk updating all project/branch details
        /// </summary>
        void Reload(ILog log);
        #endregion // Methods
    } // IProject

    /// <summary>
    /// 
    /// </summary>
    public interface IProjectCore : IProject, ICanImportEnvironment, IHasEnvironment
    {
        #region Properties

        /// <summary>
        /// 
        /// </summary>
        IProjectSummaryCore ProjectSummary { get; }

        /// <summary>
        /// 
        /// </summary>
        IEnumerable<IProjectDLC> DLCProjects { get; }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Save the local configuration file if one exists.
        /// </summary>
        bool SaveLocal();
        #endregion // Methods
    } // IProjectCore

    /// <summary>
    /// 
    /// </summary>
    public interface IProjectDLC : IProject, ICanImportEnvironment, IHasEnvironment
    {
        #region Properties

        /// <summary>
        /// 
        /// </summary>
        IProjectSummaryContentPack ProjectSummary { get; }

        /// <summary>
        /// 
        /// </summary>
        IProjectCore CoreProject { get; }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="includeSelf"></param>
        /// <returns></returns>
        IEnumerable<IProjectDLC> WalkContentPackChain(bool includeSelf);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="includeSelf"></param>
        /// <returns></returns>
        IEnumerable<IProject> WalkProjectChain(bool includeSelf);

        /// <summary>
        /// 
        /// </summary>
        bool IsTitleUpdateContentPackEnabled();
        #endregion // Methods
    } // IProjectDLC

    /// <summary>
    /// 
    /// </summary>
    public interface IProjectSummary
    {
        #region Properties

        /// <summary>
        /// 
        /// </summary>
        string Key { get; }

        /// <summary>
        /// 
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// 
        /// </summary>
        string RootDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ConfigurationFilename { get; }
        #endregion // Properties
    } // IProjectSummary

    /// <summary>
    /// 
    /// </summary>
    public interface IProjectSummaryContentPack : IProjectSummary
    {
        #region Properties

        /// <summary>
        /// 
        /// </summary>
        ContentPackType ContentPackType { get; }

        /// <summary>
        /// 
        /// </summary>
        ContentPackFlags ContentPackFlags { get; }

        /// <summary>
        /// 
        /// </summary>
        string PreviousContentPack { get; }

        /// <summary>
        /// 
        /// </summary>
        string BaseContentPack { get; }
        #endregion // Properties
    } // IProjectSummaryContentPack

    /// <summary>
    /// 
    /// </summary>
    public interface IProjectSummaryCore : IProjectSummary
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        string ContentPacksConfigurationFilename { get; }

        /// <summary>
        /// 
        /// </summary>
        string LocalConfigurationFilename { get; }
        #endregion // Properties
    } // IProjectSummaryCore
} // LORVIVIO.Configuration
