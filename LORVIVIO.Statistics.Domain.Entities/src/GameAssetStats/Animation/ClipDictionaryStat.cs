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

        #region Properties
        public virtual LORVIVIO.Statistics.Domain.Entities.GameAssets.Build Build { get; set; }

        public virtual LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary ClipDictionary { get; set; }

        /// <summary>
        /// The number of clips in the dictionary.
        /// </summary>
        public virtual int ClipCount { get; set; }
        #endregion // Properties
    } // ClipDictionaryStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation namespace
