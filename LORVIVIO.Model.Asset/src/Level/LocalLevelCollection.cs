using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Asset.Level
{
    /// <summary>
    /// Level collection built from the export data on disk; it keeps the game view and configs that
    /// were used to build it.
    /// </summary>
    public class LocalLevelCollection : LevelCollectionBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Config"/> property.
        /// </summary>
        private IConfig _config;

        /// <summary>
        /// The private field used for the <see cref="BugstarConfig"/> property.
        /// </summary>
        private IBugstarConfig _bugstarConfig;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Configuration object being used by this collection.
        /// </summary>
        public ConfigGameView GameView { get; set; }

        /// <summary>
        /// Configuration object being used by this collection.
        /// </summary>
        public IConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Configuration object being used by this collection.
        /// </summary>
        public IBugstarConfig BugstarConfig
        {
            get { return _bugstarConfig; }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Takes the game view from the factory without copying it; the factory disposes it, so
        /// this collection must not outlive the factory.
        /// </summary>
        public LocalLevelCollection(ConfigGameView gv, IConfig config, IBugstarConfig bugstarConfig)
        {
            this.GameView = gv;
            this._config = config;
            this._bugstarConfig = bugstarConfig;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Loads stats level by level, with one call per level, unlike the database collection
        /// which batches all levels into one request.
        /// </summary>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            foreach (ILevel level in this.Levels)
            {
                level.LoadStats(statsToLoad);
            }
        }
        #endregion // Methods

    } // LocalLevelCollection
}
