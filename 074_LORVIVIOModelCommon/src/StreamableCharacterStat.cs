namespace LORVIVIO.Model.Common
{

    #region StreamableCharacterStat
    /// <summary>
    /// Streamable stats for characters.
    /// </summary>
    public static class StreamableCharacterStat
    {
        #region Constants
        public const string PlatformStatsString = "CFB24178-DF83-4DFD-BE91-BE06025F8C2A";
        #endregion // Constants

        #region Stats
        public static readonly StreamableStat PlatformStats = new StreamableStat(PlatformStatsString, true, true);
        #endregion // Stats
    } // StreamableCharacterStat
    #endregion // StreamableCharacterStat

} // LORVIVIO.Model.Common namespace
