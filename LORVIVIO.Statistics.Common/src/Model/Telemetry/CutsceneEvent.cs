/*
 * Telemetry event subtype that records which cutscene it concerns, on top of the metric and
 * timestamp inherited from TelemetryEvent.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Model.Organisation;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Cutscene entity model object.
    /// </summary>
    [DataContract]
    public class CutsceneEvent : TelemetryEvent
    {
        #region Properties
        [DataMember]
        public String CutsceneName { get; set; }
        #endregion // Properties
    } // CutsceneEvent
    
} // LORVIVIO.Statistics.Common.Model.Telemetry
