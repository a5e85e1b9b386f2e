using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the telemetry reports: the platforms to query and the players, by handle, age, country or social club name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TelemetryParams : PerUserParams
    {
        #region Properties
        /// <summary>
        /// Platforms whose telemetry is queried.
        /// </summary>
        [DataMember]
        public List<TELLAVOPlatform> Platforms { get; set; }

        /// <summary>
        /// Youngest player age to include; null for no limit.
        /// </summary>
        [DataMember]
        public int? AgeMin { get; set; }

        /// <summary>
        /// Oldest player age to include; null for no limit.
        /// </summary>
        [DataMember]
        public int? AgeMax { get; set; }

        /// <summary>
        /// Country codes of the social club accounts to include; empty for all.
        /// </summary>
        [DataMember]
        public List<String> CountryCodes { get; set; }

        /// <summary>
        /// Social club nicknames to include; empty for all.
        /// </summary>
        [DataMember]
        public List<String> SocialClubUsernames { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public TelemetryParams()
        {
            Platforms = new List<TELLAVOPlatform>();
            CountryCodes = new List<String>();
            SocialClubUsernames = new List<String>();
        }
        #endregion // Constructor(s)
    } // TelemetryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
