namespace LORVIVIO.Configuration.Bugstar
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 
    /// </summary>
    public interface IBugstarConfig
    {
        /// <summary>
        /// Service endpoints and credentials for the bug tracker; ProjectId links levels and
        /// studios through their BugstarId values.
        /// </summary>
        Uri AttachmentService { get; }
        Uri AuthenticationService { get; }
        /// <summary>
        /// Plain int; the unit is not fixed by this contract.
        /// </summary>
        int CookieTimeout { get; }
        string ExternalDomain { get; }
        IReadOnlyList<string> LogDirectories { get; }
        UInt32 ProjectId { get; }
        string ProjectName { get; }
        string ReadOnlyUsername { get; }
        string ReadOnlyPassword { get; }
        Uri RESTService { get; }

        /// <summary>
        /// The bug tracker's map id for a level (bugstar.xml Levels/Level name and id); false when
        /// the level has none.
        /// </summary>
        bool TryGetLevelId(string levelName, out UInt32 id);
        string UserDomain { get; }
    } // IBugstarConfig
} // LORVIVIO.Configuration
