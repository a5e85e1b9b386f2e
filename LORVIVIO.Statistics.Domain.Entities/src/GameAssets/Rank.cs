namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A rank a player reaches at a given amount of experience.
    /// </summary>
    public class Rank : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Rank"/> class.
        /// </summary>
        public Rank()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The level of the rank; one rank is stored per level.
        /// </summary>
        public virtual uint Level { get; set; }

        /// <summary>
        /// The experience needed to reach the rank.
        /// </summary>
        public virtual uint Experience { get; set; }

        /// <summary>
        /// The name of the rank.
        /// </summary>
        public virtual string Name { get; set; }
        #endregion // Properties
    } // Rank
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
