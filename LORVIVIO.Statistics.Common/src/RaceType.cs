namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Type of a race; a number the game sends that no member holds maps to Unknown.
    /// </summary>
    public enum RaceType
    {
        Unknown = -1,
        Standard = 0
    } // RaceType
} // LORVIVIO.Statistics.Common namespace
