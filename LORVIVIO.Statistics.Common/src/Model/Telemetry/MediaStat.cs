using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Telemetry statistic for one piece of media (a website or a TV show): how often and how
    /// long it was watched and by how many gamers.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MediaStat
    {
        #region Properties
        /// <summary>
        /// Hash of the media's name.
        /// </summary>
        [DataMember]
        public UInt32 Hash { get; set; }

        /// <summary>
        /// Name of the media, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Display name of the media, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String FriendlyName { get; set; }

        /// <summary>
        /// Number of times the media was visited.
        /// </summary>
        [DataMember]
        public UInt64 Count { get; set; }

        /// <summary>
        /// Total time spent on the media.
        /// </summary>
        [DataMember]
        public UInt64 Duration { get; set; }

        /// <summary>
        /// Number of gamers that visited the media.
        /// </summary>
        [DataMember]
        public UInt64 UniqueGamers { get; set; }
        #endregion // Properties
    } // MediaStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
