namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Represents the top level object for the player session engagement with radio stations stat.
    /// </summary>
    [ReportType]
    [Serializable]
    [DataContract(Name = "RadioStationSessionStat")]
    public class RadioStationSessionStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the game asset id for the radio station this telemetry relates to.
        /// </summary>
        [DataMember]
        public long RadioStationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the radio station this telemetry item relates to.
        /// </summary>
        [DataMember]
        public String RadioStationName { get; set; }

        /// <summary>
        /// Gets or sets the friendly name of the radio station this telemetry item relates
        /// to. This is the in game name.
        /// </summary>
        [DataMember]
        public String RadioStationFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the identifier for this radio station. This is the key that 
        /// the RPF wad name is based on.
        /// </summary>
        [DataMember]
        public String RadioStationIdentifier { get; set; }
        
        /// <summary>
        /// Gets or sets the total number of times this station was tuned to from its
        /// GUI.
        /// </summary>
        [DataMember]
        public int TotalTimesTuned { get; set; }

        /// <summary>
        /// Gets or sets the total amount of time spent listening to this radio station.
        /// </summary>
        [DataMember]
        public long TotalTimeSpentListening { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that have listened to this station during their
        /// game session.
        /// </summary>
        [DataMember]
        public long NumberOfGamers { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
