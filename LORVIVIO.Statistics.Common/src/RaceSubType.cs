namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Sub type of a race, as the number the game sends; a number no member holds maps to Unknown.
    /// </summary>
    public enum RaceSubType
    {
        Unknown = -1
    } // RaceSubType
} // LORVIVIO.Statistics.Common namespace
