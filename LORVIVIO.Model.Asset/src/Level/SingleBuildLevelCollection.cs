/*
 * Holds the levels of one build and loads their statistics with one batched service request keyed
 * by that build's identifier. LoadStats sends every level's hash along with the requested stats,
 * then passes each returned result to the level with the same hash. Results whose identifier
 * matches no level are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Asset.Level
{
    public class SingleBuildLevelCollection : LevelCollectionBase
    {
        #region Properties
        public string BuildIdentifier
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructors
        public SingleBuildLevelCollection(string buildIdentifier)
            : base()
        {
            this.BuildIdentifier = buildIdentifier;
        }
        #endregion // Constructors

        #region Methods
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            try
            {
                using (BuildClient gameAssetClient = new BuildClient())
                {
                    // The request lists every level's hash, so a single call covers the whole
                    // collection.
                    StreamableStatFetchDto fetchDto = new StreamableStatFetchDto(
                        this.Levels.Select(item => item.Hash).ToList(), 
                        statsToLoad.ToList());

                    IList<LevelStatDto> stats = gameAssetClient.GetMultipleLevelStats(this.BuildIdentifier, fetchDto);
                    // Keyed by hash so each returned stat's Identifier can be matched;
                    // ToDictionary throws when two levels share a hash, which ends in the catch
                    // below.
                    IDictionary<uint, DbLevel> levels = this.Levels.ToDictionary(item => item.Hash, item => item as DbLevel);
                    foreach (LevelStatDto statDto in stats)
                    {
                        if (levels.ContainsKey(statDto.Identifier))
                        {
                            DbLevel level = levels[statDto.Identifier];
                            level.LoadStatsFromDatabase(statDto, statsToLoad);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and not rethrown, so the levels keep whatever stats they
                // already had.
                Log.Log__Exception(ex, "Unhandled exception while retrieving stats from the database.");
            }
        }
        #endregion // Methods
    } // SingleBuildLevelCollection
}
