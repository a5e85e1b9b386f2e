using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.VerticaData
{
    /// <summary>
    /// A gamer as the online services know him: his handle on one platform.
    /// </summary>
    [Serializable]
    [DataContract]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class Gamer
    {
        #region Properties
        [DataMember]
        public String GamerHandle { get; set; }

        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Id of the gamer's player account.
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }
        #endregion // Properties
    } // Gamer
} // LORVIVIO.Statistics.Common.Model.VerticaData namespace
