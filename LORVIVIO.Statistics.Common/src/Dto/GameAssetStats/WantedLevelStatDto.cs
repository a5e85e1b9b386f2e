namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// Data transfer class that describes a statistic for the amount of civilians 
    /// that are in each wanted level.
    /// </summary>
    public class WantedLevelStatDto : DtoBase
    {
        #region Properties
        
        /// <summary>
        /// Gets or sets the wanted level that this stat has been calculated for.
        /// </summary>
        public uint WantedLevel { get; set; }

        /// <summary>
        /// Gets or sets the amount of the peds in the game that are using this wanted
        /// level.
        /// </summary>
        public float Percentage { get; set; }
        #endregion // Properties
    } // WantedLevelStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
