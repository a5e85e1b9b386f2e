using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.VerticaData
{
    /// <summary>
    /// A clan (crew) of gamers.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Clan
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Id of the clan; its members are looked up by it.
        /// </summary>
        [DataMember]
        public long Id { get; set; }
        #endregion // Properties
    } // Clan
} // LORVIVIO.Statistics.Common.Model.VerticaData namespace
