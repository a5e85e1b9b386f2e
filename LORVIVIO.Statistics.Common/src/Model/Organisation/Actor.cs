using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Organisation
{
    /// <summary>
    /// Actor class; an actor can be a gamer (user) or actor group.  
    /// Telemetry stats are recorded against an actor.
    /// </summary>
    [DataContract]
    public abstract class Actor
    {
        #region Properties
        /// <summary>
        /// Telemetry stats are recorded against this id for both gamers and groups.
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String Name { get; set; }
        #endregion // Properties
    } // Actor

} // LORVIVIO.Statistics.Common.Model.Organisation
