namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Sub type of a deathmatch, as the number the game sends; a number no member holds maps to Unknown.
    /// </summary>
    public enum DeathmatchSubType
    {
        Unknown = -1
    } // DeathmatchSubType
} // LORVIVIO.Statistics.Common namespace
