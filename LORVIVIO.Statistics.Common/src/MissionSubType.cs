namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Sub type of a mission, as the number the game sends; a number no member holds maps to Unknown.
    /// </summary>
    public enum MissionSubType
    {
        Unknown = -1
    } // MissionSubType
} // LORVIVIO.Statistics.Common namespace
