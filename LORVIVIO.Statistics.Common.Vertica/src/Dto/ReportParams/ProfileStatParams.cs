using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the profile stat reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProfileStatParams : TelemetryParams
    {
    } // ProfileStatParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
