using System;
using System.Linq;

namespace LORVIVIO.Configuration
{
    #region MapNotFoundException Class
    /// <summary>
    /// Exception from the MapNotFoundException class hierarchy; thrown when
    /// a map does not exist.
    /// </summary>
    public class MapNotFoundException : Exception
    {
        #region Constructors
        public MapNotFoundException(String mapName)
            : base(String.Format("Map identified by '{0}' not found.", mapName))
        {
        }
        #endregion // Constructors
    }
    #endregion // MapNotFoundException Class

    #region LevelNotUniqueException Class
    /// <summary>
    /// Exception from the LevelNotUniqueException class hierarchy; thrown when
    /// a unique level cannot be found.
    /// </summary>
    public class LevelNotUniqueException : Exception
    {
        #region Properties
        /// <summary>
        /// Number of levels discovered.
        /// </summary>
        public int LevelCount { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// LevelCount keeps the number found, so callers can tell zero matches from several.
        /// </summary>
        public LevelNotUniqueException(int levelCount)
            : base(String.Format("Unique level not found ({0} found).", levelCount))
        {
            LevelCount = levelCount;
        }

        public LevelNotUniqueException(int levelCount, Exception inner)
            : base(String.Format("Unique level not found ({0} found).", levelCount), inner)
        {
            LevelCount = levelCount;
        }
        #endregion // Constructors
    }
    #endregion // LevelNotUniqueException Class

} // LORVIVIO.Configuration namespace
