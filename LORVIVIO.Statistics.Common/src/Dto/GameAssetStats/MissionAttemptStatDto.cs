namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Report;
    using LORVIVIO.Statistics.Common.Dto.Enums;

    /// <summary>
    /// Represents the top level object for the player session engagement with missions stat.
    /// </summary>
    [Serializable]
    [XmlRoot("MissionAttemptStat")]
    [ReportType]
    [DataContract(Name = "MissionAttemptStat")]
    public class MissionAttemptStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the mission this telemetry stat relates to.
        /// </summary>
        [DataMember]
        public string MissionName { get; set; }

        /// <summary>
        /// Gets or sets the game type this mission was played on.
        /// </summary>
        [DataMember]
        public GameTypeDto GameType { get; set; }

        /// <summary>
        /// Gets or sets the total number of attempts contributing to this stat.
        /// </summary>
        [DataMember]
        public long TotalAttempts { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that passed this mission.
        /// </summary>
        [DataMember]
        public decimal TotalPassed { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that failed this mission.
        /// </summary>
        [DataMember]
        public decimal TotalFailed { get; set; }

        /// <summary>
        /// Gets or sets the total amount of time spent attempting this mission.
        /// </summary>
        [DataMember]
        public decimal TotalTime { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that attempted this mission.
        /// </summary>
        [DataMember]
        public long NumGamersAttempted { get; set; }

        /// <summary>
        /// Gets the number of attempts at this mission that don't have a pass or fail mission
        /// gate event.
        /// </summary>
        public decimal TotalUnknown
        {
            // Attempts with neither a pass nor a fail: 10 attempts, 6 passed and 3 failed gives 1.
            // The empty setter only lets serializers that need a setter accept the property;
            // assigned values are dropped.
            get { return (decimal)this.TotalAttempts - this.TotalPassed - this.TotalFailed; }
            set { }
        }

        /// <summary>
        /// Gets the average number of times gamers attempted this mission.
        /// </summary>
        public double AverageAttempts
        {
            get 
            {
                // The guard avoids dividing by zero, so no gamers yields 0. For example, 12
                // attempts by 4 gamers gives 3.0.
                if (NumGamersAttempted != 0)
                {
                    return (double)TotalAttempts / NumGamersAttempted;
                }
                else
                {
                    return 0;
                }
            }
            set { }
        }

        /// <summary>
        /// Gets the average amount of time spent attempting this mission.
        /// </summary>
        public double AverageTime
        {
            get
            {
                // Zero attempts yields 0 instead of a division error. For example, a TotalTime of
                // 300 over 12 attempts gives 25.
                if (TotalAttempts != 0)
                {
                    return (double)TotalTime / TotalAttempts;
                }
                else
                {
                    return 0;
                }
            }
            set { }
        }
        #endregion // Properties
    }
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
