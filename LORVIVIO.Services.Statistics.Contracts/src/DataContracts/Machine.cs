/*
 * Describes the host machine of a session and is embedded in ApplicationSession.Machine; the
 * counts and memory capacity are unsigned, so they cannot hold negative values.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class Machine
    {
        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string ProcessorName { get; set; }

        [DataMember]
        public uint LogicalProcessorCount { get; set; }

        [DataMember]
        public uint CoreCount { get; set; }

        [DataMember]
        public ulong MemoryCapacity { get; set; }

        [DataMember]
        public string GraphicsCardName { get; set; }
    }
}
