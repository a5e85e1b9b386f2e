namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Category of a freemode mission.
    /// </summary>
    public enum FreemodeMissionCategory
    {
        Unknown
    } // FreemodeMissionCategory
} // LORVIVIO.Statistics.Common namespace
