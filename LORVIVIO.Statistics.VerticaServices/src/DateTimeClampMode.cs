using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Model;
using LORVIVIO.Model.Statistics;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report
{
    /// <summary>
    /// Picks the floor or ceiling value when clamping a date range.
    /// </summary>
    public enum DateTimeClampMode
    {
        /// <summary>
        /// Zero makes Floor the default for an unset or default(DateTimeClampMode) value.
        /// </summary>
        Floor = 0,
        /// <summary>
        /// Rounds a range boundary up instead of down.
        /// </summary>
        Ceiling = 1,
    }
}
