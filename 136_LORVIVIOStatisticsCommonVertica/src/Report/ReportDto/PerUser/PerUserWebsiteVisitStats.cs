using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;

namespace LORVIVIO.Statistics.Common.Vertica.Report.ReportDto.PerUser
{
    /// <summary>
    /// Websites one user visited.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PerUserWebsiteVisitStats : PerUserStat<List<MediaStat>>
    {
    } // PerUserWebsiteVisitStats
} // LORVIVIO.Statistics.Common.Vertica.Report.ReportDto.PerUser namespace
