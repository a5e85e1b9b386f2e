namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation
{
    /// <summary>
    /// The stats of a cutscene in one build.
    /// </summary>
    public class CutsceneStat : LORVIVIO.Statistics.Domain.Entities.DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="CutsceneStat"/> class.
        /// </summary>
        public CutsceneStat()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // CutsceneStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation namespace
