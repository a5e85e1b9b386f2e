/*
 * Builds a studio description from one XML element by matching each direct child element by name
 * and copying its trimmed text into the matching property. The constructor runs the parse at once,
 * so a settable property holds the value of its element, or null when that element is absent.
 * Subnet entries go through ParseSubnetMasks and ParseIPNetwork, which accept both a SubnetMasks
 * list and a single bare SubnetMask element. Entries that fail to convert are logged as warnings
 * and dropped. Unknown child elements are logged at debug level and otherwise ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{

    /// <summary>
    /// Represents a studio within the game config.
    /// </summary>
    internal class StudioMinimal : IStudio
    {
        #region Constants

        /// <summary>
        /// Local names of the studio's child elements. String.Equals compares them ordinally and
        /// case-sensitively, so the XML must use this exact casing; namespaces are ignored because
        /// only LocalName is compared.
        /// </summary>
        private const String XML_ELEM_NAME = "Key";
        private const String XML_ELEM_FRIENDLY_NAME = "FriendlyName";
        private const String XML_ELEM_SUBNET_MASK = "SubnetMask";
        /// <summary>
        /// SubnetMask serves twice: as the single legacy element directly under the studio, and as
        /// each entry inside a SubnetMasks element.
        /// </summary>
        private const String XML_ELEM_SUBNET_MASKS = "SubnetMasks";
        private const String XML_ELEM_DOMAIN = "Domain";
        private const String XML_ELEM_NETWORK_DRIVE = "NetworkDrive";
        private const String XML_ELEM_ACTIVE_DIRECTORY_DOMAIN = "ActiveDirectoryDomain";
        private const String XML_ELEM_EXCHANGE_SERVER = "ExchangeServer";
        private const String XML_ELEM_AUTOMATED_USERNAME = "AutomatedUsername";
        private const String XML_ELEM_AUTOMATED_FRIENDLY_NAME = "AutomatedFriendlyName";
        private const String XML_ELEM_TIME_ZONE_ID = "TimeZoneId";
        private const String XML_ELEM_ABBREVIATED_NAME = "AbbreviatedName";
        private const String XML_ELEM_PERFORCE_SERVER = "PerforceServer";
        private const String XML_ELEM_PERFORCE_AUTOMATION_DATA_SERVER = "PerforceAutomationDataServer";
        private const String XML_ELEM_PERFORCE_MOCAP_SERVER = "PerforceMocapServer";
        private const String XML_ELEM_PERFORCE_SWARM_SERVER = "PerforceSwarmServer";
        #endregion // Constants

        public uint BugstarId
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Filled from the Key element, not from an element called Name.
        /// </summary>
        public String Name { get; private set; }

        public String FriendlyName { get; private set; }

        public String AbbreviatedName { get; private set; }

        /// <summary>
        /// BuilderName is read from AutomatedFriendlyName, and BuilderUser below is read from
        /// AutomatedUsername.
        /// </summary>
        public string BuilderName { get; private set; }

        public string BuilderUser { get; private set; }

        /// <summary>
        /// Stays null when the studio has neither a SubnetMasks nor a SubnetMask child; otherwise
        /// it is a read-only list that may be empty.
        /// </summary>
        public IReadOnlyCollection<IPNetwork> IPNetworks { get; private set; }

        /// <summary>
        /// Filled from the PerforceServer element.
        /// </summary>
        public String DefaultPerforceServer { get; private set; }

        public String PerforceAutomationDataServer { get; private set; }

        public String PerforceMocapServer { get; private set; }

        public String NetworkDrive { get; private set; }

        public String Domain { get; private set; }

        public String ExchangeServer { get; private set; }

        public String ActiveDirectoryDomain { get; private set; }

        public String TimeZoneId { get; private set; }

        public String PerforceSwarmServer { get; private set; }

        public string DistributedNetworkPath
        {
            get { throw new NotImplementedException(); }
        }

        public IReadOnlyDictionary<StudioServerType, IStudioPerforceServer> PerforceServers
        {
            get { throw new NotImplementedException(); }
        }

        public string PerforceSwarmAutomationDataServer
        {
            get { throw new NotImplementedException(); }
        }

        public StudioIconCollection Icons
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Constructor; specifying XML element to load configuration data from.
        /// </summary>
        /// <param name="log">The log that any errors encountered should be sent to.</param>
        /// <param name="xmlStudioElem">An XML element that describes the config data.</param>
        public StudioMinimal(ILog log, XElement xmlStudioElem)
        {
            // Every value is set here during construction, and only the element's direct children
            // are read.
            ParseStudioElement(log, xmlStudioElem);
        }

        public TimeZoneInfo GetTimeZoneInfo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts one element's trimmed text into an IPNetwork. Any exception from the IPNetwork
        /// constructor is logged as a warning that names the SubnetMask element and becomes a null
        /// return, so one bad entry does not stop the parse.
        /// </summary>
        private IPNetwork ParseIPNetwork(ILog log, XElement xmlSubnetElem)
        {
            try
            {
                return new IPNetwork(xmlSubnetElem.Value.Trim());
            }
            catch (Exception ex)
            {
                log.ToolExceptionAsWarning(ex, "Unable to convert {0} element to a IPNetwork object.",
                    XML_ELEM_SUBNET_MASK);
            }
            // Reached only when the constructor threw; callers check for null and skip the entry.
            return null;
        }

        /// <summary>
        /// Loads the studio settings from the studio xml element that has been specified.
        /// </summary>
        private void ParseStudioElement(ILog log, XElement xmlStudioElem)
        {
            // Each child is tested against the names in turn, and continue ends the tests at the
            // first match. A repeated name overwrites the earlier value: FriendlyName "A" followed
            // by FriendlyName "B" leaves "B".
            foreach (XElement xmlStudioChildElem in xmlStudioElem.Elements())
            {
                if (String.Equals(XML_ELEM_NAME, xmlStudioChildElem.Name.LocalName))
                {
                    // Value joins all the text inside the element and Trim drops surrounding
                    // whitespace, so <Key> abc </Key> yields "abc".
                    Name = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_FRIENDLY_NAME, xmlStudioChildElem.Name.LocalName))
                {
                    FriendlyName = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_ABBREVIATED_NAME, xmlStudioChildElem.Name.LocalName))
                {
                    AbbreviatedName = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_SUBNET_MASKS, xmlStudioChildElem.Name.LocalName))
                {
                    // SubnetMasks and a legacy SubnetMask may both appear. Whichever comes later
                    // replaces IPNetworks instead of adding to it.
                    IPNetworks = ParseSubnetMasks(log, xmlStudioChildElem);
                    continue;
                }
                // Support the legacy format
                if (String.Equals(XML_ELEM_SUBNET_MASK, xmlStudioChildElem.Name.LocalName))
                {
                    // legacyMode makes ParseSubnetMasks read this element's own text as a single
                    // network.
                    IPNetworks = ParseSubnetMasks(log, xmlStudioChildElem, legacyMode: true);
                    continue;
                }
                if (String.Equals(XML_ELEM_PERFORCE_SERVER, xmlStudioChildElem.Name.LocalName))
                {
                    DefaultPerforceServer = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_PERFORCE_AUTOMATION_DATA_SERVER, xmlStudioChildElem.Name.LocalName))
                {
                    PerforceAutomationDataServer = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_PERFORCE_MOCAP_SERVER, xmlStudioChildElem.Name.LocalName))
                {
                    PerforceMocapServer = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_NETWORK_DRIVE, xmlStudioChildElem.Name.LocalName))
                {
                    NetworkDrive = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_EXCHANGE_SERVER, xmlStudioChildElem.Name.LocalName))
                {
                    ExchangeServer = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_DOMAIN, xmlStudioChildElem.Name.LocalName))
                {
                    Domain = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_ACTIVE_DIRECTORY_DOMAIN, xmlStudioChildElem.Name.LocalName))
                {
                    ActiveDirectoryDomain = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_AUTOMATED_USERNAME, xmlStudioChildElem.Name.LocalName))
                {
                    BuilderUser = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_AUTOMATED_FRIENDLY_NAME, xmlStudioChildElem.Name.LocalName))
                {
                    BuilderName = (xmlStudioChildElem.Value.Trim());
                    continue;
                }
                if (String.Equals(XML_ELEM_TIME_ZONE_ID, xmlStudioChildElem.Name.LocalName))
                {
                    // String.Intern returns the pooled instance for this text, so studios with the
                    // same time zone id share one string object.
                    TimeZoneId = (String.Intern(xmlStudioChildElem.Value.Trim()));
                    continue;
                }
                if (String.Equals(XML_ELEM_PERFORCE_SWARM_SERVER, xmlStudioChildElem.Name.LocalName))
                {
                    PerforceSwarmServer = (xmlStudioChildElem.Value.Trim());
                    continue;
                }

                // An unrecognised child is not an error: it is passed to LogXmlInfo.Debug with the
                // parent studio element as context, and the loop moves on.
                LogXmlInfo.Debug(log, xmlStudioElem, "Unknown child Element on Studio element: '{0}'.",
                    xmlStudioChildElem.Name.LocalName);
            }
        }

        /// <summary>
        /// Loads the studio settings from the studio xml element that has been specified.
        /// 
        /// Legacy mode should be set to true if the XML element maps to an IPNetwork not a
        /// list of IP networks.
        /// </summary>
        private IReadOnlyCollection<IPNetwork> ParseSubnetMasks(ILog log, XElement xmlElem, bool legacyMode = false)
        {
            // Build
            IList<IPNetwork> ipNetworks = new List<IPNetwork>();
            // In legacy mode xmlElem is itself a SubnetMask element, so its own text is the only
            // network and the result holds at most one entry.
            if (legacyMode)
            {
                IPNetwork ipNetwork = ParseIPNetwork(log, xmlElem);
                if (null != ipNetwork)
                {
                    ipNetworks.Add(ipNetwork);
                }
            }
            else 
            {
                // A bare name in XPathSelectElements selects only direct SubnetMask children, in
                // document order. Example: three children where the second fails to convert give a
                // two-entry list.
                foreach (XElement xmlSubnetElem in xmlElem.XPathSelectElements(XML_ELEM_SUBNET_MASK))
                {
                    IPNetwork ipNetwork = ParseIPNetwork(log, xmlSubnetElem);
                    if (null != ipNetwork)
                    {
                        ipNetworks.Add(ipNetwork);
                    }
                }
            }
            // The list is wrapped read-only so callers cannot add or remove entries. When nothing
            // converted, the result is an empty collection, not null.
            return (new System.Collections.ObjectModel.ReadOnlyCollection<IPNetwork>(ipNetworks));
        }
    }

}
