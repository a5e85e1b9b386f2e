namespace LORVIVIO.Configuration.Installer
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IWritableConfig : IConfig, ICanImportEnvironment, IHasEnvironment
    {
        #region Properties

        /// <summary>
        /// Date/time that tools were initially installed.
        /// </summary>
        new DateTime InstallTime { get; set; }

        /// <summary>
        /// Running user e-mail address and domain name / username.
        /// </summary>
        new string Username { get; set; }

        /// <summary>
        /// 
        /// </summary>
        new String HostName { get; set; }

        /// <summary>
        /// Running user e-mail address.
        /// </summary>
        new string EmailAddress { get; set; }

        /// <summary>
        /// True when running from the automation machine. (cruise control machine)
        /// </summary>
        new bool IsAutomationMachine { get; set; }

        /// <summary>
        /// True if version control is enabled.
        /// </summary>
        new bool VersionControlEnabled { get; set; }

        /// <summary>
        /// True if the file association for hooking tool up the data should always
        /// be synced (slow process)
        /// </summary>
        bool AlwaysUpdateFileAssociations { get; set; }

        /// <summary>
        /// 
        /// </summary>
        IWriteableToolsVersion WriteableVersion { get; }

        /// <summary>
        /// 
        /// </summary>
        int? AutodeskMaxInstallationSelection { get; set; }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Saves the data back to the local project file
        /// </summary>
        bool SaveLocal();

        /// <summary>
        /// Sets the version control settings up for the local config
        /// </summary>
        void SetVersionControlSettings(string server, string username, string workspace); 
        #endregion // Methods
    } // IWritableConfig
} // LORVIVIO.Configuration
