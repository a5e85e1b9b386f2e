using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Class representing historical daily transaction stats.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [LORVIVIO.Model.Common.Report.ReportType]
    public class HistoricalTransactionStats : SortedDictionary<DateTime, HistoricalTransactionStat>
    {
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
