/*
 * Holds the Bugstar settings as properties set from inside the assembly, plus a lookup of level
 * ids by level name. By default LevelIds is an empty case-insensitive dictionary. With that
 * default, TryGetLevelId finds "Downtown" under "downtown", and returns false with id 0 for an
 * unknown name.
 */
namespace LORVIVIO.Configuration.Bugstar
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Implements the <see cref="IBugstarConfig"/> interface; filled by
    /// <see cref="XmlConfigReader.ReadBugstarConfig"/> from the project's bugstar.xml.
    /// </summary>
    internal class BugstarConfig : IBugstarConfig
    {
        #region Properties
        public Uri AttachmentService { get; internal set; }
        public Uri AuthenticationService { get; internal set; }
        public int CookieTimeout { get; internal set; }
        public string ExternalDomain { get; internal set; }
        public IReadOnlyList<string> LogDirectories { get; internal set; }
        public UInt32 ProjectId { get; internal set; }
        public string ProjectName { get; internal set; }
        public string ReadOnlyUsername { get; internal set; }
        public string ReadOnlyPassword { get; internal set; }
        public Uri RESTService { get; internal set; }
        public string UserDomain { get; internal set; }
        /// <summary>
        /// A dictionary assigned through the internal setter replaces this one and brings its own
        /// comparer.
        /// </summary>
        public IDictionary<string, UInt32> LevelIds { get; internal set; } = new Dictionary<string, UInt32>(StringComparer.OrdinalIgnoreCase);

        public bool TryGetLevelId(string levelName, out UInt32 id)
        {
            // A null levelName throws ArgumentNullException from the dictionary lookup.
            return LevelIds.TryGetValue(levelName, out id);
        }
        #endregion // Properties
    } // BugstarConfig
} // LORVIVIO.Configuration.Bugstar
