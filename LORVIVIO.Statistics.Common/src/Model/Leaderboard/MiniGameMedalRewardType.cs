namespace LORVIVIO.Statistics.Common.Model.Leaderboard
{
    /// <summary>
    /// Medal a mini game awards, as the leaderboards store it. Zero is no medal; a better medal
    /// has a higher value, so the highest medal a player holds is the largest value stored.
    /// </summary>
    public enum MiniGameMedalRewardType
    {
        /// <summary>
        /// No medal.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bronze medal.
        /// </summary>
        Bronze = 1,

        /// <summary>
        /// Silver medal.
        /// </summary>
        Silver = 2,

        /// <summary>
        /// Gold medal.
        /// </summary>
        Gold = 3
    } // MiniGameMedalRewardType
} // LORVIVIO.Statistics.Common.Model.Leaderboard
