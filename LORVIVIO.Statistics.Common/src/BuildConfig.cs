namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Build configuration of the game executable a stat came from; the names are the ones the game reports.
    /// </summary>
    public enum BuildConfig
    {
        Unknown,
        Debug,
        Beta,
        BankRelease,
        Release,
        Final
    } // BuildConfig
} // LORVIVIO.Statistics.Common namespace
