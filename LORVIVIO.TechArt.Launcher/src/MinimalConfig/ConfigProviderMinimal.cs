using System;

using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    /// <summary>
    /// Provides a simple config implementation that can initialise with the minimal amount of information.
    /// Designed to be a minimal footprint intended for incorporating into installers or packages where a full config implementation is not needed.
    /// </summary>
    public class ConfigProviderMinimal : 
        IConfigProvider
    {
        /// <summary>
        /// Kept in a field so the setter can raise BranchChanged, while the constructor assigns it
        /// without raising the event.
        /// </summary>
        private IBranch _branch;

        public IApplicationCollection ApplicationCollection
        {
            get { throw new NotImplementedException(); }
        }

        public LORVIVIO.Configuration.Bugstar.IBugstarConfig BugstarConfig
        {
            get { throw new NotImplementedException(); }
        }

        public IConfig Config { get; }

        public LORVIVIO.Configuration.Hub.IHubConfig HubConfig
        {
            get { throw new NotImplementedException(); }
        }
        
        public ILevelCollection LevelCollection
        {
            get { throw new NotImplementedException(); }
        }

        public IProject Project { get; }
        
        public IBranch Branch
        {
            get { return _branch; }
            // Raises the event on every assignment, even when the same branch is set again.
            set
            {
                _branch = value;
                BranchChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creates and instance of ConfigProviderMinimal
        /// </summary>
        /// <param name="config">The minimal config object</param>
        /// <param name="project">The target project</param>
        /// <param name="branch">The target project branch</param>
        public ConfigProviderMinimal(IConfig config, IProject project, IBranch branch)
        {
            _branch = branch;
            Config = config;
            Project = project;
        }
        
        #region Events

        public event EventHandler BranchChanged;
        #endregion
    }
}
