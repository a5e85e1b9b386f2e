/*
 * Freemode match statistics for a mini-game. It adds only a string Identifier to the name,
 * creator, start position and totals of its base class.
 */
using System;
using LORVIVIO.Base.Math;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeMiniGameStat : FreemodeMatchStatBase
    {
        [DataMember]
        public string Identifier
        {
            get;
            set;
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
