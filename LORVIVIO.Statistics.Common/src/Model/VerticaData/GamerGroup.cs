using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.VerticaData
{
    /// <summary>
    /// A named list of gamers kept in the Vertica database.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GamerGroup
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public List<Gamer> Gamers { get; set; }
        #endregion // Properties
    } // GamerGroup
} // LORVIVIO.Statistics.Common.Model.VerticaData namespace
