using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Class representing historical daily invite invoked, sent, and acceptance stats.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    [LORVIVIO.Model.Common.Report.ReportType]
    public class HistoricalInviteStats : SortedDictionary<DateTime, HistoricalInviteStat>
    {
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
