using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A build of the game that stats are gathered for.
    /// </summary>
    public class Build : GameAssetBase<BuildDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Build()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual uint? GameVersion { get; set; }
        public virtual bool HasAssetStats { get; set; }
        public virtual bool HasProcessedStats { get; set; }
        public virtual bool HasAutomatedEverythingStats { get; set; }
        public virtual bool HasAutomatedMapOnlyStats { get; set; }
        public virtual bool HasAutomatedNighttimeMapOnlyStats { get; set; }
        public virtual bool HasMagDemoStats { get; set; }
        public virtual bool HasMemShortfallStats { get; set; }
        public virtual bool HasShapeTestStats { get; set; }
        #endregion // Properties

        /// <summary>
        /// Takes the game version with the name and identifier; the Has... features are worked
        /// out by the server from the stats it holds.
        /// </summary>
        public override void Update(BuildDto dto)
        {
            base.Update(dto);
            this.GameVersion = dto.GameVersion;
            this.HasAssetStats = dto.HasAssetStats;
            this.HasProcessedStats = dto.HasProcessedStats;
            this.HasAutomatedEverythingStats = dto.HasAutomatedEverythingStats;
            this.HasAutomatedMapOnlyStats = dto.HasAutomatedMapOnlyStats;
            this.HasAutomatedNighttimeMapOnlyStats = dto.HasAutomatedNighttimeMapOnlyStats;
            this.HasMagDemoStats = dto.HasMagDemoStats;
            this.HasMemShortfallStats = dto.HasMemShortfallStats;
            this.HasShapeTestStats = dto.HasShapeTestStats;
        } // Update
    } // Build
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
