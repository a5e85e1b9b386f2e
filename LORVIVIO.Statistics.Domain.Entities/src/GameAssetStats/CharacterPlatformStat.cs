namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// The per-platform sizes of a character stat.
    /// </summary>
    public class CharacterPlatformStat : GameAssetPlatformStatBase
    {
        #region Constructor(s)
        public CharacterPlatformStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual CharacterStat CharacterStat { get; set; }
        #endregion // Properties
    } // CharacterPlatformStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
