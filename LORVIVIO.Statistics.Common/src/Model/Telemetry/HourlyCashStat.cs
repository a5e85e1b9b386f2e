using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Multiplayer cash and experience per character in one hour of gameplay.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class HourlyCashStat
    {
        #region Properties
        /// <summary>
        /// Hour of gameplay, counted from the character's start.
        /// </summary>
        [DataMember]
        public UInt32 GameplayHour { get; set; }

        /// <summary>
        /// Cash earned per character in the hour.
        /// </summary>
        [DataMember]
        public Decimal CashEarned { get; set; }

        /// <summary>
        /// Cash spent per character in the hour.
        /// </summary>
        [DataMember]
        public Decimal CashSpent { get; set; }

        /// <summary>
        /// Experience earned per character in the hour.
        /// </summary>
        [DataMember]
        public Decimal XPEarned { get; set; }

        /// <summary>
        /// Number of characters that played the hour.
        /// </summary>
        [DataMember]
        public UInt64 CharacterCount { get; set; }

        /// <summary>
        /// Number of gamers that played the hour.
        /// </summary>
        [DataMember]
        public UInt64 GamerCount { get; set; }

        /// <summary>
        /// Rank reached by the end of the hour, with the progress to the next rank as the fraction.
        /// </summary>
        [DataMember]
        public Single Rank { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="HourlyCashStat"/> class.
        /// </summary>
        public HourlyCashStat()
        {
        }

        /// <summary>
        /// Starts the stats of one hour of gameplay.
        /// </summary>
        public HourlyCashStat(UInt32 gameplayHour)
        {
            GameplayHour = gameplayHour;
        }
        #endregion // Constructor(s)
    } // HourlyCashStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
