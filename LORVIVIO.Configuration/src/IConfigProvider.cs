namespace LORVIVIO.Configuration
{
    using System;
    using LORVIVIO.Configuration.Bugstar;
    using LORVIVIO.Configuration.Hub;

    /// <summary>
    /// 
    /// </summary>
    public interface IConfigProvider
    {
        /// <summary>
        /// Event that gets fired when the current branch is changed.
        /// </summary>
        event EventHandler BranchChanged;

        /// <summary>
        /// Subscribers to BranchChanged should re-read branch-dependent values, because this is the
        /// only settable member.
        /// </summary>
        IApplicationCollection ApplicationCollection { get; }
        /// <summary>
        /// Setting this changes the current branch; per the event's own summary, BranchChanged
        /// fires when it changes.
        /// </summary>
        IBranch Branch { get; set; }
        IBugstarConfig BugstarConfig { get; }
        IConfig Config { get; }
        IHubConfig HubConfig { get; }
        ILevelCollection LevelCollection { get; }
        IProject Project { get; }
    } // IConfigProvider
} // LORVIVIO.Configuration
