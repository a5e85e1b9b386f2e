namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Type of a multiplayer match, as the number the game sends.
    /// </summary>
    public enum MatchType
    {
        Freemode = 0,
        Mission,
        Deathmatch,
        Race,
        Survival
    } // MatchType
} // LORVIVIO.Statistics.Common namespace
