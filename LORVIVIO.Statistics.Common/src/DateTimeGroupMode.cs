namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Length of the time buckets that dated statistics are grouped into.
    /// </summary>
    public enum DateTimeGroupMode
    {
        Minutes5,
        Minutes15,
        Minutes30,
        Hour,
        Day,
        Week,
        Month,
        Year
    } // DateTimeGroupMode
} // LORVIVIO.Statistics.Common namespace
