/*
 * Counts how often one exit code occurred; ExitCode is nullable, so a null code can have its own
 * count.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class ExitCodeCountPair
    {
        [DataMember]
        public int? ExitCode { get; set; }

        [DataMember]
        public int Occurences { get; set; }
    }
}
