namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation
{
    /// <summary>
    /// The stats of a clip dictionary in one build.
    /// </summary>
    public class ClipDictionaryStat : LORVIVIO.Statistics.Domain.Entities.DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ClipDictionaryStat"/> class.
        /// </summary>
        public ClipDictionaryStat()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // ClipDictionaryStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation namespace
