using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the freemode reports, naming the tutorial content that is reported apart.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreemodeTelemetryParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Root content ids of the tutorial races.
        /// </summary>
        [DataMember]
        public List<String> TutorialRaceRootContentIds { get; set; }

        /// <summary>
        /// Root content ids of the tutorial missions.
        /// </summary>
        [DataMember]
        public List<String> TutorialMissionRootContentIds { get; set; }

        /// <summary>
        /// Root content ids of the tutorial last team standing missions.
        /// </summary>
        [DataMember]
        public List<String> TutorialLTSMissionRootContentIds { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public FreemodeTelemetryParams()
        {
            TutorialRaceRootContentIds = new List<String>();
            TutorialMissionRootContentIds = new List<String>();
            TutorialLTSMissionRootContentIds = new List<String>();
        }
        #endregion // Constructor(s)
    } // FreemodeTelemetryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
