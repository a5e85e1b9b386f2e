/*
 * Pairs a date with a launch count; DetailedApplicationLaunchData.LaunchesPerDay holds an array of
 * these.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class DayCountPair
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int LaunchCount { get; set; }
    }
}
