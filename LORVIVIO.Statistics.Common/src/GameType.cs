namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Whether a game asset or stat belongs to single player or multiplayer.
    /// </summary>
    public enum GameType
    {
        SinglePlayer,
        MultiPlayer
    } // GameType
} // LORVIVIO.Statistics.Common namespace
