namespace LORVIVIO.Model.Common.Mission
{
    /// <summary>
    /// The kind of a mission.
    /// </summary>
    public enum MissionCategory
    {
        /// <summary>A mission of no other category.</summary>
        Other,
    } // MissionCategory
} // LORVIVIO.Model.Common.Mission namespace
