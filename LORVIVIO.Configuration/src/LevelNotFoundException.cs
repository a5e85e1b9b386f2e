using System;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Filename is String.Empty when the single-argument constructor is used, and never null from
    /// that path.
    /// </summary>
    public class LevelNotFoundException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; with no filename.
        /// </summary>
        /// <param name="levelName">Level name.</param>
        public LevelNotFoundException(String levelName)
            : base(String.Format("Level {0} not found.", levelName))
        {
            LevelName = levelName;
            // Empty rather than null, so callers can use String.IsNullOrEmpty on Filename without
            // a null check.
            Filename = String.Empty;
        }

        /// <summary>
        /// Constructor; with filename.
        /// </summary>
        /// <param name="levelName">Level name.</param>
        /// <param name="filename">Filename.</param>
        public LevelNotFoundException(String levelName, String filename)
            : base(String.Format("Level {0} not found.", levelName))
        {
            LevelName = levelName;
            // The filename is stored exactly as passed, so a null here stays null.
            Filename = filename;
        }

        /// <summary>
        /// Constructor; with filename and inner Exception.
        /// </summary>
        /// <param name="levelName">Level name.</param>
        /// <param name="filename">Filename.</param>
        /// <param name="inner">Inner Exception.</param>
        public LevelNotFoundException(String levelName, String filename, Exception inner)
            : base(String.Format("Level {0} not found.", levelName), inner)
        {
            LevelName = levelName;
            Filename = filename;
        }
        #endregion // Constructor(s)

        #region Properties
        public String LevelName
        {
            get;
            private set;
        }

        public String Filename
        {
            get;
            private set;
        }
        #endregion // Properties
    }
} // LORVIVIO.Configuration namespace
