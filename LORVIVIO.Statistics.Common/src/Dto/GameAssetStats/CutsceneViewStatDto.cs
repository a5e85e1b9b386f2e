namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Represents the top level object for the player session engagement with cutscenes stat.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CursceneViewStat")]
    [ReportType]
    public class CutsceneViewStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the cutscene this telemetry stat relates to.
        /// </summary>
        [DataMember]
        public string CutsceneName { get; set; }

        /// <summary>
        /// Gets or sets the total duration to this cutscene.
        /// </summary>
        [DataMember]
        public double CutsceneDuration { get; set; }

        /// <summary>
        /// Gets or sets the average amount of time gamers spent watching this cutscene.
        /// </summary>
        [DataMember]
        public double AverageTimeWatched { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that started viewing this cutscene.
        /// </summary>
        [DataMember]
        public int Started { get; set; }

        /// <summary>
        /// Gets or sets the total number of gamers that skipped this cutscene.
        /// </summary>
        [DataMember]
        public int Skipped { get; set; }

        /// <summary>
        /// Gets the total number of gamers that made to the end of this cutscene without
        /// skipping.
        /// </summary>
        [DataMember]
        public int Ended
        {
            // Always derived: 40 started and 15 skipped gives 25. The result goes negative if
            // Skipped ever exceeds Started.
            get { return this.Started - this.Skipped; }
            // The empty setter lets the data contract serializer assign the member when reading;
            // the incoming value is discarded.
            set { }
        }

        /// <summary>
        /// Gets or sets the total number of gamers that viewed this cutscene.
        /// </summary>
        [DataMember]
        public long NumGamers { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
