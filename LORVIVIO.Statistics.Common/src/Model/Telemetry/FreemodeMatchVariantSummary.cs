/*
 * Adds nothing to the user-generated match base; it is a concrete class, so that base can be
 * instantiated.
 */
using System;
using LORVIVIO.ManagedRage;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeMatchVariantSummary : FreemodeUGCMatchBase 
    {
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
