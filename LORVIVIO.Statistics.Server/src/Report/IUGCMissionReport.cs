namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Marks a report over user generated missions, which takes the mission filters (categories,
    /// creation dates, creators, published only) besides its telemetry restrictions.
    /// </summary>
    internal interface IUGCMissionReport
    {
    } // IUGCMissionReport
} // LORVIVIO.Statistics.Server.Report
