/*
 * Describes a studio: names, IP networks, Perforce servers keyed by StudioServerType, network and
 * domain settings, builder account, time zone, icons and bug-tracker id.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Configuration
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IStudio
    {
        String Name { get; }
        String FriendlyName { get; }
        String AbbreviatedName { get; }
        IReadOnlyCollection<IPNetwork> IPNetworks { get; }
        /// <summary>
        /// Because this is a dictionary keyed by server type, a studio holds at most one server per
        /// StudioServerType.
        /// </summary>
        IReadOnlyDictionary<StudioServerType, IStudioPerforceServer> PerforceServers { get; }
        String DefaultPerforceServer { get; }
        String PerforceAutomationDataServer { get; }
        String PerforceMocapServer { get; }
        String PerforceSwarmServer { get; }
        String PerforceSwarmAutomationDataServer { get; }
        String NetworkDrive { get; }
        string DistributedNetworkPath { get; }
        String ExchangeServer { get; }
        String Domain { get; }
        String ActiveDirectoryDomain { get; }
        String BuilderUser { get; }
        String BuilderName { get; }
        String TimeZoneId { get; }
        StudioIconCollection Icons { get; }
        /// <summary>
        /// Plain UInt32, unlike the nullable ILevel.BugstarId, so every studio carries a value.
        /// </summary>
        UInt32 BugstarId { get; }

        // Extraneous members.
        TimeZoneInfo GetTimeZoneInfo();
    }
}
