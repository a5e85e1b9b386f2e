namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Enumeration denoting mode available for gamer kills vs deaths pie charts
    /// </summary>
    public enum KillDeathMode
    {
        /// <summary>
        /// Kills is pinned to zero, so an unset value means Kills; Deaths follows as 1, and
        /// reordering would change values already sent.
        /// </summary>
        Kills = 0,
        Deaths
    }
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
