using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Cutscene Light telemetry stat aggregation object.
    /// </summary>
    [Serializable]
    [DataContract]
    [ReportType(Enum="CutsceneLightReport", StatsEnumNamespace="LORVIVIO.Statistics.Common.Dto.Telemetry.Raw")]
    public class CutsceneLightStat
    {
        #region Properties
        /// <summary>
        /// Cutscene name.
        /// </summary>
        [DataMember]
        public String CutsceneName { get; set; }

        /// <summary>
        /// Sample size.
        /// </summary>
        [DataMember]
        public Int32 SampleSize { get; set; }

        /// <summary>
        /// Directional light intensity reading.
        /// </summary>
        [DataMember]
        public CutsceneLightReading Directional { get; set; }

        /// <summary>
        /// Scene light intensity reading.
        /// </summary>
        [DataMember]
        public CutsceneLightReading Scene { get; set; }

        /// <summary>
        /// LOD light intensity reading.
        /// </summary>
        [DataMember]
        public CutsceneLightReading LOD { get; set; }

        /// <summary>
        /// Total light intensity reading.
        /// </summary>
        [DataMember]
        public CutsceneLightReading Total { get; set; }
        
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public CutsceneLightStat()
        {
            // All four readings start as empty objects, so they are never null after construction.
            // Each value in them starts at 0 until it is filled.
            this.Directional = new CutsceneLightReading();
            this.Scene = new CutsceneLightReading();
            this.LOD = new CutsceneLightReading();
            this.Total = new CutsceneLightReading();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
