namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A variant of a mini game.
    /// </summary>
    public class MiniGameVariant : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MiniGameVariant"/> class.
        /// </summary>
        public MiniGameVariant()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The match type the variant is played as.
        /// </summary>
        public virtual EnumReference<LORVIVIO.Statistics.Common.MatchType> MatchType { get; set; }

        /// <summary>
        /// Where the variant is started in the world.
        /// </summary>
        public virtual float X { get; set; }
        public virtual float Y { get; set; }
        public virtual float Z { get; set; }
        #endregion // Properties
    } // MiniGameVariant
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
