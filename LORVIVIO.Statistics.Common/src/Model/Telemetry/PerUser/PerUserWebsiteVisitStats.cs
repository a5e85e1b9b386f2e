using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.PerUser
{
    /// <summary>
    /// Websites one user visited.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerUserWebsiteVisitStats : PerUserStat<List<MediaStat>>
    {
    } // PerUserWebsiteVisitStats
} // LORVIVIO.Statistics.Common.Model.Telemetry.PerUser namespace
