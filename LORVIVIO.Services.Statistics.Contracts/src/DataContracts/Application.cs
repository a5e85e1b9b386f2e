/*
 * Carries five string fields describing a launched program; it travels inside the
 * ApplicationSession sent to AddSession.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class Application
    {
        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Project { get; set; }

        [DataMember]
        public string ToolsRoot { get; set; }

        [DataMember]
        public string LaunchLocation { get; set; }
    }
}
