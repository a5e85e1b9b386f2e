/*
 * Describes the start of one session, keyed by SessionGuid, and bundles application, user and
 * machine data; AddSession is one-way, so the sender gets no reply confirming it arrived.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class ApplicationSession
    {
        [DataMember]
        public Guid SessionGuid { get; set; }

        [DataMember]
        public DateTime OpenTimestamp { get; set; }

        [DataMember]
        public Guid? ParentSessionGuid { get; set; }

        [DataMember]
        public Application Application { get; set; }

        [DataMember]
        public User User { get; set; }

        [DataMember]
        public Machine Machine { get; set; }
    }
}
