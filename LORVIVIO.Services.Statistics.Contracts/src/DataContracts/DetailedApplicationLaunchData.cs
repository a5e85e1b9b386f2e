/*
 * The result of GetDetailedApplicationLaunchData for one application: exit-code counts and per-day
 * launch counts.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class DetailedApplicationLaunchData
    {
        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public ExitCodeCountPair[] ExitCodeCounts { get; set; }

        [DataMember]
        public DayCountPair[] LaunchesPerDay { get; set; }

        [DataMember]
        public string ParentApplicationName { get; set; }

        /// <summary>
        /// DataContractSerializer does not run constructors, so this hook is where defaults go; an
        /// array missing from the message would stay null, and replacing it with an empty array
        /// lets callers iterate without null checks.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (ExitCodeCounts == null)
            {
                ExitCodeCounts = new ExitCodeCountPair[0];
            }
            if (LaunchesPerDay == null)
            {
                LaunchesPerDay = new DayCountPair[0];
            }
        }
    }
}
