using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.VerticaData
{
    /// <summary>
    /// A named list of social club user names kept in the Vertica database.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserGroup
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public List<String> Users { get; set; }
        #endregion // Properties
    } // UserGroup
} // LORVIVIO.Statistics.Common.Model.VerticaData namespace
