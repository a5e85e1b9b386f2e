/*
 * One row of the GetBasicApplicationLaunchData result: a launch count for an application name,
 * plus a parent application name.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class BasicApplicationLaunchData
    {
        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public int LaunchCount { get; set; }

        [DataMember]
        public string ParentApplicationName { get; set; }
    }
}
