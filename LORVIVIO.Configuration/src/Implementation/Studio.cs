/*
 * Builds one studio's settings from a studios.meta Item element and exposes them read-only. The
 * constructor makes a single pass over the child elements, setting scalar properties and
 * collecting subnets. Afterwards it turns the collected values into the IPNetworks list and the
 * PerforceServers map. Because that map is built after the pass, child element order does not
 * matter. The icon collection is created lazily from the logger and Name that the constructor
 * stores, and GetTimeZoneInfo resolves TimeZoneId on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Configuration.Implementation
{

    /// <summary>
    /// Studio class; one Item of the studios.meta file.
    /// </summary>
    [DebuggerDisplay("Studio: {Name}")]
    internal class Studio : IStudio
    {
        #region Constants
        /// <summary>
        /// This name has three uses: it is a switch case for a bare subnet child, the relative
        /// XPath for children of SubnetMasks, and the element named in the conversion warning.
        /// </summary>
        private const String XmlElemSubnetMask = "SubnetMask";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// This logger is assigned as the constructor's final step and is used only by the lazy
        /// Icons getter, which passes it to StudioIconCollection.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// The StudioIconCollection, held as object: a field of that type makes loading a Studio
        /// need the WPF imaging types, which exist only where WPF does.
        /// </summary>
        private object _icons;
        #endregion // Fields

        #region Properties
        public String Name { get; private set; }
        public String FriendlyName { get; private set; }
        public String AbbreviatedName { get; private set; }
        public IReadOnlyCollection<IPNetwork> IPNetworks { get; private set; }
        public IReadOnlyDictionary<StudioServerType, IStudioPerforceServer> PerforceServers { get; private set; }
        public String DefaultPerforceServer { get; private set; }
        public String PerforceAutomationDataServer { get; private set; }
        public String PerforceMocapServer { get; private set; }
        public String PerforceSwarmServer { get; private set; }
        public String PerforceSwarmAutomationDataServer { get; private set; }
        public String NetworkDrive { get; private set; }
        public string DistributedNetworkPath { get; private set; }
        public String ExchangeServer { get; private set; }
        public String Domain { get; private set; }
        public String ActiveDirectoryDomain { get; private set; }
        public String BuilderUser { get; private set; }
        public String BuilderName { get; private set; }
        public String TimeZoneId { get; private set; }

        /// <summary>
        /// Studio icons; created on first use.
        /// </summary>
        public StudioIconCollection Icons
        {
            // The first call creates the collection for this studio's Name and caches it in
            // _icons, and later calls cast the cached object back. The cast is always valid
            // because only this line assigns the field.
            get { return (StudioIconCollection)(_icons ?? (_icons = new StudioIconCollection(_log, this.Name))); }
        }
        public UInt32 BugstarId { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from a studios.meta Item element.  Absent elements leave their property
        /// null (IPNetworks empty, BugstarId 0).
        /// </summary>
        public Studio(ILog log, XElement xmlStudioElem)
        {
            // Subnets are gathered here from both the SubnetMasks list and bare SubnetMask
            // children, and they are wrapped read-only after the pass.
            List<IPNetwork> ipNetworks = new List<IPNetwork>();
            foreach (XElement xmlElem in xmlStudioElem.Elements())
            {
                // The value is the trimmed text of the whole element, so a repeated scalar element
                // overwrites the earlier one and the last occurrence wins.
                String value = xmlElem.Value.Trim();
                switch (xmlElem.Name.LocalName)
                {
                    case "Key": this.Name = value; break;
                    case "FriendlyName": this.FriendlyName = value; break;
                    case "AbbreviatedName": this.AbbreviatedName = value; break;
                    // Each SubnetMask child is added to the list, and any other element inside the
                    // container is ignored without a log entry.
                    case "SubnetMasks":
                        foreach (XElement xmlSubnetElem in xmlElem.XPathSelectElements(XmlElemSubnetMask))
                            AddIPNetwork(log, ipNetworks, xmlSubnetElem.Value.Trim());
                        break;
                    // A SubnetMask given directly under the Item is accepted too, so subnets from
                    // both forms accumulate in one list.
                    case XmlElemSubnetMask: AddIPNetwork(log, ipNetworks, value); break;
                    case "PerforceServer": this.DefaultPerforceServer = value; break;
                    case "PerforceAutomationDataServer": this.PerforceAutomationDataServer = value; break;
                    case "PerforceMocapServer": this.PerforceMocapServer = value; break;
                    case "PerforceSwarmServer": this.PerforceSwarmServer = value; break;
                    case "PerforceSwarmAutomationDataServer": this.PerforceSwarmAutomationDataServer = value; break;
                    case "NetworkDrive": this.NetworkDrive = value; break;
                    case "DistributedNetworkPath": this.DistributedNetworkPath = value; break;
                    case "ExchangeServer": this.ExchangeServer = value; break;
                    case "Domain": this.Domain = value; break;
                    case "ActiveDirectoryDomain": this.ActiveDirectoryDomain = value; break;
                    case "AutomatedUsername": this.BuilderUser = value; break;
                    case "AutomatedFriendlyName": this.BuilderName = value; break;
                    // Interning makes studios that share a time zone id share one string instance.
                    case "TimeZoneId": this.TimeZoneId = String.Intern(value); break;
                    // This parse is unguarded, so empty, non-numeric, negative or out-of-range
                    // text throws FormatException or OverflowException out of the constructor, and
                    // no Studio is created.
                    case "BugstarId": this.BugstarId = UInt32.Parse(value); break;
                    default:
                        // An unrecognised child element only produces a debug log entry and never
                        // stops loading.
                        log.Debug("Unknown child Element on Studio element: '{0}'.", xmlElem.Name.LocalName);
                        break;
                }
            }
            // If no subnet element was present or every subnet was rejected, IPNetworks is an
            // empty collection rather than null.
            this.IPNetworks = new ReadOnlyCollection<IPNetwork>(ipNetworks);

            // The servers are known by the studio's short name.
            String alias = this.AbbreviatedName ?? this.Name;
            // A server type is added to the map only when its address element was present, so
            // lookups by StudioServerType must tolerate a missing key.
            Dictionary<StudioServerType, IStudioPerforceServer> servers = new Dictionary<StudioServerType, IStudioPerforceServer>();
            // The default server is paired with PerforceSwarmServer, which may be null. For
            // example, an Item with PerforceServer and AbbreviatedName but no swarm element yields
            // one entry under that short name whose swarm value is null.
            if (null != this.DefaultPerforceServer)
                servers.Add(StudioServerType.StudioPerforceServer, new StudioPerforceServer(StudioServerType.StudioPerforceServer, alias, this.DefaultPerforceServer, this.PerforceSwarmServer));
            if (null != this.PerforceAutomationDataServer)
                servers.Add(StudioServerType.StudioAutomationDataServer, new StudioPerforceServer(StudioServerType.StudioAutomationDataServer, alias, this.PerforceAutomationDataServer, this.PerforceSwarmAutomationDataServer));
            // The mocap server never has a swarm server.
            if (null != this.PerforceMocapServer)
                servers.Add(StudioServerType.StudioMocapServer, new StudioPerforceServer(StudioServerType.StudioMocapServer, alias, this.PerforceMocapServer, null));
            this.PerforceServers = new ReadOnlyDictionary<StudioServerType, IStudioPerforceServer>(servers);

            // The logger is assigned only here, which is safe because nothing in the constructor
            // reads _log.
            this._log = log;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Time zone of the studio; throws TimeZoneNotFoundException for an unknown id.
        /// </summary>
        public TimeZoneInfo GetTimeZoneInfo()
        {
            // When TimeZoneId is null because the element was absent, FindSystemTimeZoneById
            // throws ArgumentNullException.
            return (TimeZoneInfo.FindSystemTimeZoneById(this.TimeZoneId));
        }
        #endregion // Methods

        #region Private Methods
        /// <summary>
        /// A subnet that IPNetwork rejects is logged as a warning and skipped.
        /// </summary>
        private static void AddIPNetwork(ILog log, IList<IPNetwork> ipNetworks, String cidr)
        {
            try
            {
                // IPNetwork parses the trimmed CIDR text, and its constructor throws on text it
                // cannot convert.
                ipNetworks.Add(new IPNetwork(cidr));
            }
            catch (Exception ex)
            {
                // Every exception is downgraded to a warning, so a bad subnet drops only that
                // entry and the remaining subnets and properties still load.
                log.ToolExceptionAsWarning(ex, "Unable to convert {0} element to a IPNetwork object.", XmlElemSubnetMask);
            }
        }
        #endregion // Private Methods
    } // Studio

} // LORVIVIO.Configuration.Implementation namespace
