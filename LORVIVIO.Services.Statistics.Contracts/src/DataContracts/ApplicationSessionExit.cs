/*
 * Reports the end of a session through SetSessionExitInfo; SessionGuid is its only field that can
 * tie it back to the ApplicationSession sent earlier.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class ApplicationSessionExit
    {
        [DataMember]
        public DateTime CloseTimestamp { get; set; }
        
        [DataMember]
        public Int32 ExitCode { get; set; }
        
        [DataMember]
        public Int64 PeakWorkingSet { get; set; }
        
        [DataMember]
        public Guid SessionGuid { get; set; }

        [DataMember]
        public Int64 TotalProcessorTime { get; set; }
    }
}
