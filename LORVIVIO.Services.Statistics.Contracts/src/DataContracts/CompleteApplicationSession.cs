/*
 * Extends ApplicationSession with the exit fields returned by GetCompleteApplicationSessionData;
 * they are nullable, so a session that has no exit data can be returned with nulls.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class CompleteApplicationSession : ApplicationSession
    {
        [DataMember]
        public DateTime? CloseTimestamp { get; set; }

        [DataMember]
        public int? ExitCode { get; set; }

        [DataMember]
        public long? PeakWorkingSet { get; set; }

        [DataMember]
        public long? TotalProcessorTime { get; set; }
    }
}
