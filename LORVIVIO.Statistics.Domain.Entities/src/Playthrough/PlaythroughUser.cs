namespace LORVIVIO.Statistics.Domain.Entities.Playthrough
{
    /// <summary>
    /// A player whose playthroughs are recorded, with the leaderboard version the player's
    /// results were recorded under.
    /// </summary>
    public class PlaythroughUser : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="PlaythroughUser"/> class.
        /// </summary>
        public PlaythroughUser()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The player's gamer handle.
        /// </summary>
        public virtual string GamerHandle { get; set; }

        /// <summary>
        /// The leaderboard version of the player's results, when known.
        /// </summary>
        public virtual uint? LeaderboardVersion { get; set; }
        #endregion // Properties
    } // PlaythroughUser
} // LORVIVIO.Statistics.Domain.Entities.Playthrough namespace
