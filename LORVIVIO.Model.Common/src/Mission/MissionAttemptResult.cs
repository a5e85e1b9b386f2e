namespace LORVIVIO.Model.Common.Mission
{
    /// <summary>
    /// The result of an attempt at a mission.
    /// </summary>
    public enum MissionAttemptResult
    {
        /// <summary>No result is known yet.</summary>
        Unknown,

        /// <summary>The mission was passed.</summary>
        Succeeded,

        /// <summary>The mission was failed.</summary>
        Failed,
    } // MissionAttemptResult
} // LORVIVIO.Model.Common.Mission namespace
