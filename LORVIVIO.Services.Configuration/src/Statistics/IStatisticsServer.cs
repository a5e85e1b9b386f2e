namespace LORVIVIO.Services.Configuration.Statistics
{
    /// <summary>
    /// A server of the tool-statistics services (application and profile sessions, reporting),
    /// which keep their data in a database.
    /// </summary>
    public interface IStatisticsServer : IDatabaseServer
    {
    }
} // LORVIVIO.Services.Configuration.Statistics namespace
