/*
 * Gathers profile stat definitions from the TELLAVO service for the Xbox360 and PS3 platforms and
 * sends the combined set to the statistics server. For each platform, an admin auth ticket
 * authorizes a metadata read, and the XML response is parsed into definition DTOs. These are
 * merged into a dictionary keyed by TellavoId and then uploaded through ProfileStatClient in one
 * UpdateDefinitions call. The shared config object supplies the credentials and game title and is
 * saved after every ticket attempt; its login details are cleared when an attempt fails. A failure
 * on one platform is logged and does not stop the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.TELLAVO;
using LORVIVIO.Base.Logging;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;

namespace LORVIVIO.Statistics.Console.Util
{
    /// <summary>
    /// Profile stat definition processor.
    /// </summary>
    public class ProfileStatDefinitionProcessor
    {
        protected ILog m_log;
        /// <summary>
        /// Shared by every ticket request: it supplies the username, password and game title, and
        /// it is written back after each login attempt.
        /// </summary>
        protected IROSConfig m_tellavoConfig;
        protected IServer m_server;

        /// <summary>
        /// The log and config are built here; only the server that receives the merged upload comes
        /// from the caller.
        /// </summary>
        public ProfileStatDefinitionProcessor(IServer server)
        {
            this.m_log = LogFactory.CreateUniversalLog(GetType().Name);
            this.m_tellavoConfig = ConfigFactory.CreateTELLAVOConfig();
            this.m_server = server;
        }

        /// <summary>
        /// Downloads profile stat definitions per platform, merges them by TellavoId and uploads the
        /// merged set in a single call.
        /// </summary>
        public void SyncProfileStatDefinitions()
        {
            // One auth service and one metadata service are created per sync and reused for both
            // platforms.
            AdminAuthService authService = new AdminAuthService(this.m_tellavoConfig);
            ProfileStatService profileStatService = new ProfileStatService(this.m_tellavoConfig);
            // Keyed by TellavoId, so a definition reported by more than one platform is uploaded
            // only once.
            IDictionary<int, ProfileStatDefinitionDto> defs = new Dictionary<int, ProfileStatDefinitionDto>();

            // Fixed platform list; its order sets which platform's definition is kept in the merge
            // below.
            IList<TELLAVOPlatform> platforms = new List<TELLAVOPlatform>();
            platforms.Add(TELLAVOPlatform.Xbox360);
            platforms.Add(TELLAVOPlatform.PS3);

            foreach (TELLAVOPlatform platform in platforms)
            {
                // Create an authentication ticket for the current platform.
                AuthTicket ticket = CreateAuthenticationTicket(authService, platform);
                // CreateAuthenticationTicket already returns null for an invalid ticket, so both
                // cases land here; the platform is skipped and the loop goes on to the next one.
                if (ticket == null || !ticket.IsValid)
                {
                    m_log.Error("Failed to get valid TELLAVO authentication ticket for {0}.", platform);
                }
                else
                {
                    m_log.Debug("Ticket received for {0}.", platform);
                    m_log.Profile("Retrieving definitions for {0}", platform);
                    IList<ProfileStatDefinitionDto> latestDefs = GetProfileStatDefinitions(profileStatService, ticket);
                    m_log.ProfileEnd();

                    foreach (ProfileStatDefinitionDto def in latestDefs)
                    {
                        // Platforms are processed Xbox360 then PS3, and the first definition seen
                        // for a TellavoId wins, so a PS3 definition sharing an Xbox360 id is dropped
                        // rather than overwriting it.
                        if (!defs.ContainsKey(def.TellavoId))
                        {
                            defs[def.TellavoId] = def;
                        }
                    }
                }
            }

            // If no platform produced a definition, nothing is sent to the server.
            if (defs.Any())
            {
                m_log.Message("{0} definitions to sync.", defs.Count);
                m_log.Profile("Updating definitions on server.");
                // The client is disposed as soon as the single UpdateDefinitions call returns or
                // throws.
                using (ProfileStatClient client = new ProfileStatClient(this.m_server))
                {
                    client.UpdateDefinitions(defs.Values.ToList());
                }
                m_log.ProfileEnd();
            }
            else 
            {
                m_log.Error("No definitions to sync.");
            }
        }

        /// <summary>
        /// Creates an authentication ticket for the specified platform.
        /// </summary>
        private AuthTicket CreateAuthenticationTicket(AdminAuthService authService, TELLAVOPlatform platform)
        {
            this.m_log.Message("Creating authentication ticket for {0}, {1}.", this.m_tellavoConfig.GameTitle, platform);
            AuthTicket authTicket = authService.CreateTicket(this.m_tellavoConfig.Username, this.m_tellavoConfig.Password,
                this.m_tellavoConfig.GameTitle, platform);
            // On failure the config's login details are cleared and the config is saved, and null
            // is returned so the caller skips this platform.
            if (authTicket == null || !authTicket.IsValid)
            {
                this.m_tellavoConfig.ClearLoginDetails();
                this.m_tellavoConfig.Save(true);
                authTicket = null;
            }
            else
            {
                // A valid ticket also saves the config, but the login details are left in place.
                this.m_tellavoConfig.Save(true);
            }
            return authTicket;
        }

        private IList<ProfileStatDefinitionDto> GetProfileStatDefinitions(ProfileStatService service, AuthTicket ticket)
        {
            IList<ProfileStatDefinitionDto> profileStatDefinitions = new List<ProfileStatDefinitionDto>();

            // The response stream is disposed once parsing ends, even if XDocument.Load throws on
            // malformed XML.
            using (Stream responseStream = service.ReadMetadata(ticket))
            {
                if (responseStream != null)
                {
                    XDocument xmlDoc = XDocument.Load(responseStream);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
                    // The prefix r is bound to the namespace URI ReadMetadataResponse, so
                    // Response, Metadata and Stat elements in any other namespace, or in none, are
                    // not matched.
                    nsmgr.AddNamespace("r", "ReadMetadataResponse");

                    foreach (XElement statElem in xmlDoc.XPathSelectElements("/r:Response/r:Metadata/r:Stat", nsmgr))
                    {
                        XAttribute idAttr = statElem.Attribute("Id");
                        XAttribute nameAttr = statElem.Attribute("Name");
                        XAttribute typeAttr = statElem.Attribute("Type");
                        XAttribute defaultAttr = statElem.Attribute("Default");
                        XAttribute commentAttr = statElem.Attribute("Comment");

                        // A Stat element missing any of the five attributes is skipped without a
                        // log entry. A present but non-integer Id makes int.Parse throw out of
                        // this method.
                        if (idAttr != null && nameAttr != null && typeAttr != null && defaultAttr != null && commentAttr != null)
                        {
                            profileStatDefinitions.Add(new ProfileStatDefinitionDto()
                            {
                                TellavoId = int.Parse(idAttr.Value),
                                Name = nameAttr.Value,
                                Type = typeAttr.Value,
                                DefaultValue = defaultAttr.Value,
                                Comment = commentAttr.Value
                            });
                        }
                    }
                }
                else
                {
                    m_log.Error("No profile stat definition data received.");
                }
            }

            // The list is empty when the stream was null or no complete Stat element was found.
            return profileStatDefinitions;
        }
    }
}
