using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// How the multiplayer tutorial races and missions were played.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class TutorialData
    {
        #region Properties
        /// <summary>
        /// Play of the tutorial races.
        /// </summary>
        [DataMember]
        public TutorialPlayerDetails RacePlayerDetails { get; set; }

        /// <summary>
        /// Play of the tutorial missions.
        /// </summary>
        [DataMember]
        public TutorialPlayerDetails MissionPlayerDetails { get; set; }

        /// <summary>
        /// Summary of each tutorial job.
        /// </summary>
        [DataMember]
        public List<FreemodeMatchVariantSummary> TutorialJobs { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="TutorialData"/> class.
        /// </summary>
        public TutorialData()
        {
            RacePlayerDetails = new TutorialPlayerDetails();
            MissionPlayerDetails = new TutorialPlayerDetails();
            TutorialJobs = new List<FreemodeMatchVariantSummary>();
        }
        #endregion // Constructor(s)
    } // TutorialData
} // LORVIVIO.Statistics.Common.Model.Telemetry
