/*
 * Answers read-only Vertica lookups for one shared WCF service object. These cover build feature
 * flags from telemetry, clan, gamer and user searches and checks, mission search, and the country
 * list. Each public method hands a private command to the ExecuteCommand it inherits from
 * ServiceBase, and that call supplies the ISession the command queries through. Commands build SQL
 * text by formatting schema names from Conversion and caller values into the string, passing text
 * values through EscapeUnderscores and EscapeLiteral first. Rows come back either from a
 * VerticaDataReader read by column position or from RetrieveAll, which maps columns onto DTOs by
 * alias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ServiceModel;
using Vertica.Data.VerticaClient;
using LORVIVIO.Base.Logging;
using LORVIVIO.TELLAVO;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Report;
using LORVIVIO.Statistics.VerticaServices.TransManager;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.Statistics.Common.Model.SocialClub;
using LORVIVIO.Statistics.Common.Model.VerticaData;

namespace LORVIVIO.Statistics.VerticaServices.Service
{
    /// <summary>
    /// WCF makes one instance serve every caller and lets calls run at the same time, so commands
    /// keep all their working state in locals and in the session they are handed; the class has no
    /// fields of its own.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataService : ServiceBase, IDataService
    {
        #region Constructor(s)
        public DataService(IVerticaServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region IDataService Methods
        public List<BuildFeatures> GetAllBuildFeatures()
        {
            // Like every public method here, this passes the work to ExecuteCommand from
            // ServiceBase, which supplies the session the command runs on and returns the
            // command's result.
            return this.ExecuteCommand<List<BuildFeatures>>(session =>
            {
                return this.GetAllBuildFeaturesCommand(session);
            }, false);
        }

        /// <summary>
        /// Starts from every distinct build version and flags each one through five more scans. The
        /// flag loops index the dictionary directly, so every version they return must also come
        /// out of GetBuildList. All the queries read the same header table with ver not null across
        /// the same platform schemas, which keeps that true; a missing key would throw
        /// KeyNotFoundException.
        /// </summary>
        private List<BuildFeatures> GetAllBuildFeaturesCommand(ISession session)
        {
            // Get list of all distinct builds across all platforms
            IEnumerable<uint> buildList = this.GetBuildList(session);
            // Keyed by version so each later flag query can find its entry; GetBuildList already
            // returns a set, so ToDictionary meets no duplicate keys.
            IDictionary<uint, BuildFeatures> buildFeaturesLookup = buildList.Select(
                item => new BuildFeatures() { BuildVersion = item }).ToDictionary(
                item => item.BuildVersion);

            // Find all builds that have the map only stats
            foreach (uint version in this.GetBuildsWithAutomatedTestNumber(session, 1))
            {
                // The argument 1 selects builds whose DRAW_LISTS rows have au equal to 1; the next
                // two loops use 2 and 6 the same way.
                buildFeaturesLookup[version].HasMapOnlyStats = true;
            }

            // Find all builds that have the everything stats
            foreach (uint version in this.GetBuildsWithAutomatedTestNumber(session, 2))
            {
                buildFeaturesLookup[version].HasEverythingStats = true;
            }

            // Find all builds that have the night time map only stats
            foreach (uint version in this.GetBuildsWithAutomatedTestNumber(session, 6))
            {
                buildFeaturesLookup[version].HasNightTimeMapOnlyStats = true;
            }

            // Find all the builds with mem shortfall stats
            foreach (uint version in this.GetBuildsWithMemShortfallStats(session))
            {
                buildFeaturesLookup[version].HasMemShortfallStats = true;
            }

            // Find all the builds with physics shapecost heatmap stats
            foreach (uint version in this.GetBuildsWithPhysicsShapecostStats(session))
            {
                buildFeaturesLookup[version].HasPhysicsShapeCostStats = true;
            }

            // The list follows dictionary enumeration order, not build order, so callers that need
            // sorted versions must sort it themselves.
            return buildFeaturesLookup.Values.ToList();
        }

        /// <summary>
        /// Sends one statement covering all platforms. Each platform adds a SELECT on its own
        /// schema's header table, the branches are chained by UNION ALL, and the outer DISTINCT
        /// merges them. With schemas A and B the text reads SELECT DISTINCT ver FROM ( SELECT
        /// DISTINCT ver FROM A.Telemetry_Gta5_header WHERE ver IS NOT NULL UNION ALL SELECT
        /// DISTINCT ver FROM B.Telemetry_Gta5_header WHERE ver IS NOT NULL ) AS AllStats;.
        /// </summary>
        private IEnumerable<uint> GetBuildList(ISession session)
        {
            // Build sql query
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT ver FROM ( ");
            bool first = true;
            foreach (TELLAVOPlatform platform in TELLAVOPlatformUtils.GetValidPlatforms())
            {
                // UNION ALL goes before every branch except the first, so the list never starts
                // with a dangling connector.
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                sb.AppendFormat(
                    "SELECT DISTINCT ver FROM {0}.Telemetry_Gta5_header WHERE ver IS NOT NULL ",
                    Conversion.PlatformToSchema(platform));
            }

            sb.Append(") AS AllStats;");

            // The set drops duplicates a second time on the client side. GetUInt32 reads ver as an
            // unsigned 32-bit value, and the ver IS NOT NULL filter keeps DBNull away from it.
            ISet<uint> buildList = new HashSet<uint>();
            using (VerticaDataReader reader = session.ExecuteQuery(sb.ToString(), CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    buildList.Add(reader.GetUInt32(0));
                }
            }

            return (buildList);
        }

        /// <summary>
        /// Runs a separate query per platform schema rather than one union and folds the results
        /// into one set, so a build seen on several platforms appears once. testNum is formatted
        /// straight into the au comparison.
        /// </summary>
        private IEnumerable<uint> GetBuildsWithAutomatedTestNumber(ISession session, uint testNum)
        {
            ISet<uint> versionList = new HashSet<uint>();

            foreach (TELLAVOPlatform platform in TELLAVOPlatformUtils.GetValidPlatforms())
            {
                string query = string.Format(@"SELECT DISTINCT h.ver
                      FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl
                      INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=dl.SubmissionId
                      WHERE h.ver IS NOT NULL AND dl.au={1};",
                      Conversion.PlatformToSchema(platform), testNum);
                using (VerticaDataReader reader =
                    session.ExecuteQuery(query, CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        versionList.Add(reader.GetUInt32(0));
                    }
                }
            }

            return (versionList);
        }

        /// <summary>
        /// Follows the same per-platform pattern as the automated test lookup, but any HEATMAP row
        /// joined to a header marks its build; the heatmap row itself is not filtered.
        /// </summary>
        private IEnumerable<uint> GetBuildsWithMemShortfallStats(ISession session)
        {
            ISet<uint> versionList = new HashSet<uint>();

            foreach (TELLAVOPlatform platform in TELLAVOPlatformUtils.GetValidPlatforms())
            {
                string query = string.Format(@"SELECT DISTINCT h.ver
                      FROM {0}.Telemetry_Gta5Debug_HEATMAP hm
                      INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=hm.SubmissionId
                      WHERE h.ver IS NOT NULL;",
                      Conversion.PlatformToSchema(platform));
                using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        versionList.Add(reader.GetUInt32(0));
                    }
                }
            }

            return (versionList);
        }

        /// <summary>
        /// Matches the heatmap lookup except that it joins SHAPETEST_COST rows.
        /// </summary>
        private IEnumerable<uint> GetBuildsWithPhysicsShapecostStats(ISession session)
        {
            ISet<uint> versionList = new HashSet<uint>();

            foreach (TELLAVOPlatform platform in TELLAVOPlatformUtils.GetValidPlatforms())
            {
                string query = string.Format(
                    @"SELECT DISTINCT h.ver
                      FROM {0}.Telemetry_Gta5Debug_SHAPETEST_COST stc
                      INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=stc.SubmissionId
                      WHERE h.ver IS NOT NULL;",
                      Conversion.PlatformToSchema(platform));
                using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        versionList.Add(reader.GetUInt32(0));
                    }
                }
            }

            return (versionList);
        }

        public List<Clan> SearchForClan(String searchName)
        {
            return this.ExecuteCommand<List<Clan>>(session =>
            {
                return this.SearchForClanCommand(session, searchName);
            }, false);
        }

        /// <summary>
        /// Clan search command.
        /// </summary>
        private List<Clan> SearchForClanCommand(ISession session, String searchName)
        {
            // ROW_NUMBER per clan Id, newest LastUpdatedDate first, keeps only the latest ClanDesc
            // row, so a clan matches on its current name alone. ILIKE makes the substring match
            // ignore case. searchName goes through EscapeUnderscores and then EscapeLiteral, so
            // a_b's becomes the pattern '%a\_b''s%'. A null searchName throws inside
            // EscapeUnderscores.
            String search = String.Format(
                @"SELECT Name, Id FROM (SELECT Name, Id, ROW_NUMBER() OVER(PARTITION BY Id ORDER BY LastUpdatedDate DESC) AS HistoryIndex FROM {0}.ClanDesc) Clans WHERE HistoryIndex=1 AND Name ILIKE '%{1}%';",
                    Conversion.SocialClubSchema(), this.EscapeLiteral(this.EscapeUnderscores(searchName)));
            StringQuery stringquery = new StringQuery(search);
            IEnumerable<Clan> results = session.RetrieveAll<Clan>(stringquery);
            return (results.ToList());
        }

        public List<Gamer> GetClanMembers(string id)
        {
            return this.ExecuteCommand<List<Gamer>>(session =>
            {
                // The string id is parsed inside the lambda, so a non-numeric or out-of-range
                // value throws FormatException or OverflowException there, and only digits ever
                // reach the SQL text.
                return this.GetClanMembersCommand(session, ulong.Parse(id));
            }, false);
        }

        /// <summary>
        /// Clan members command.
        /// </summary>
        private List<Gamer> GetClanMembersCommand(ISession session, ulong id)
        {
            // Takes the newest ClanMembers row per Id for this clan and joins it by SolvitraId to
            // the newest PlayerAccount row per AccountId and platform. ISNULL(LastUpdatedDate,
            // CreatedDate) lets accounts that were never updated still rank by their creation
            // date. The aliases GamerHandle and Platform line up with Gamer's members for
            // RetrieveAll.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT UserName AS GamerHandle, PlatformId AS Platform, AccountId AS Id ");
            query.Append("FROM (");
            query.Append("SELECT SolvitraId, ROW_NUMBER() OVER(PARTITION BY Id ORDER BY LastUpdatedDate DESC) AS HistoryIndex ");
            query.Append("FROM SocialClub.ClanMembers ");
            query.AppendFormat("WHERE ClanId={0} ", id);
            query.Append(") ClanMembers ");
            query.Append("INNER JOIN (");
            query.Append("SELECT SolvitraId, UserName, PlatformId, AccountId, ");
            query.Append("ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            query.Append("FROM SocialClub.PlayerAccount ");
            query.Append(") PlayerAccounts ON PlayerAccounts.HistoryIndex=1 AND PlayerAccounts.SolvitraId=ClanMembers.SolvitraId ");
            query.Append("WHERE ClanMembers.HistoryIndex=1;");

            StringQuery stringQuery = new StringQuery(query.ToString());
            IEnumerable<Gamer> results = session.RetrieveAll<Gamer>(stringQuery);
            return (results.ToList());
        }

        /// <param name="platforms">Platforms to restrict search to.</param>
        public List<Gamer> SearchForGamer(String searchName, IList<TELLAVOPlatform> platforms)
        {
            return this.ExecuteCommand<List<Gamer>>(session =>
            {
                return this.SearchForGamerCommand(session, searchName, platforms);
            }, false);
        }

        /// <summary>
        /// Gamer search command.
        /// </summary>
        private List<Gamer> SearchForGamerCommand(ISession session, String searchName, 
            IList<TELLAVOPlatform> platforms)
        {
            // Platforms become a comma-separated IN list of their TELLAVO ids; ids 3 and 5, for
            // example, give IN (3, 5). That filter runs before ROW_NUMBER, so each account's
            // latest row is chosen among the requested platforms only. The newest row must then
            // match the name through ILIKE, so a handle from an older row no longer finds the
            // account.
            String search = String.Format(
                @"SELECT UserName AS GamerHandle, PlatformId AS Platform, AccountId AS Id FROM (SELECT UserName, PlatformId, AccountId, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex FROM {0}.PlayerAccount WHERE PlatformId IN ({1})) Players WHERE HistoryIndex=1 AND UserName ILIKE '%{2}%';",
                    Conversion.SocialClubSchema(), 
                    String.Join(", ", platforms.Select(item => TELLAVOPlatformUtils.PlatformToTellavoId(item))),
                    this.EscapeLiteral(this.EscapeUnderscores(searchName)));
            StringQuery stringquery = new StringQuery(search);
            IEnumerable<Gamer> results = session.RetrieveAll<Gamer>(stringquery);
            return (results.ToList());
        }

        public List<Gamer> ValidateGamerList(List<Gamer> gamers)
        {
            return this.ExecuteCommand<List<Gamer>>(session =>
            {
                return this.ValidateGamerListCommand(session, gamers);
            }, false);
        }

        /// <summary>
        /// Gamer validation command.
        /// </summary>
        private List<Gamer> ValidateGamerListCommand(ISession session, List<Gamer> gamers)
        {
            // Collects the gamers the database does hold, one entry per handle found, built with
            // the stored spelling and the group's platform.
            List<Gamer> invalidGamerList = new List<Gamer>();

            // Go through and validate each platforms gamertags seperately
            foreach (IGrouping<TELLAVOPlatform, Gamer> platformGroup in gamers.GroupBy(item => item.Platform))
            {
                // Handles are lowered and compared against LOWER(UserName), so the check ignores
                // case. Handles Foo and bar on one platform give IN ('foo', 'bar'), and if only
                // FOO is stored, the result holds Gamer FOO on that platform. Handles that are not
                // found add nothing, and a null GamerHandle throws at ToLower.
                String query = String.Format(@"SELECT DISTINCT UserName FROM {0}.PlayerAccount WHERE LOWER(UserName) IN ('{1}') AND PlatformId = {2};",
                    Conversion.SocialClubSchema(), 
                    String.Join("', '", platformGroup.Select(item => this.EscapeLiteral(item.GamerHandle.ToLower()))),
                    TELLAVOPlatformUtils.PlatformToTellavoId(platformGroup.Key));
                using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
                {
                    // Add a gamer here that represents a entry in the database
                    while (reader.Read())
                    {
                        invalidGamerList.Add(
                            new Gamer() { GamerHandle = reader.GetString(0), Platform = platformGroup.Key });
                    }
                }
            }

            // An empty input list forms no groups, runs no query and returns an empty list.
            return invalidGamerList;
        }

        public List<string> SearchForUser(String searchName)
        {
            return this.ExecuteCommand<List<String>>(session =>
            {
                return this.SearchForUserCommand(session, searchName);
            }, false);
        }

        /// <summary>
        /// User search command.
        /// </summary>
        private List<string> SearchForUserCommand(ISession session, String searchName)
        {
            List<string> gamers = new List<string>();

            // Returns each matching Nickname once, matched as a substring that ignores case, with
            // underscores taken literally.
            String search = String.Format(
                @"SELECT DISTINCT Nickname FROM {0}.SolvitraAccount WHERE Nickname ILIKE '%{1}%';",
                    Conversion.SocialClubSchema(), this.EscapeLiteral(this.EscapeUnderscores(searchName)));
            using (VerticaDataReader reader = session.ExecuteQuery(search, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    gamers.Add(reader.GetString(0));
                }
            }
            return gamers;
        }

        public List<string> ValidateUserList(List<string> users)
        {
            return this.ExecuteCommand<List<string>>(session =>
            {
                return this.ValidateUserListCommand(session, users);
            }, false);
        }

        /// <summary>
        /// User validation command.
        /// </summary>
        private List<string> ValidateUserListCommand(ISession session, List<String> users)
        {
            List<string> validGamerList = new List<string>();

            // Unlike the gamer check, this compares Nickname with IN directly and without LOWER,
            // so the match is case-sensitive and returns only nicknames exactly as stored.
            string query = String.Format(
                @"SELECT DISTINCT Nickname FROM {0}.SolvitraAccount WHERE Nickname IN ('{1}');",
                Conversion.SocialClubSchema(), String.Join("', '", users.Select(item => this.EscapeLiteral(item))));

            using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    validGamerList.Add(reader.GetString(0));
                }
            }

            return validGamerList;
        }

        public List<UGCMission> SearchForMission(string searchName, MissionSearchFilters filters)
        {
            return this.ExecuteCommand<List<UGCMission>>(session =>
            {
                return this.SearchForMissionCommand(session, searchName, filters);
            }, false);
        }

        private List<UGCMission> SearchForMissionCommand(ISession session, string searchName, MissionSearchFilters filters)
        {
            #region Query Building
            string query = this.CreateMissionSearchQueryString(searchName, filters);
            #endregion // Query Building

            List<UGCMission> missions = new List<UGCMission>();
            using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    // Columns are read by position, so these ordinals must follow the SELECT order
                    // in CreateMissionSearchQueryString: content id, name, platform id, creator
                    // name, created date, version.
                    UGCMission mission = new UGCMission();
                    mission.Identifier = reader.GetString(0);
                    mission.Name = reader.GetString(1);
                    // PlatformId is read as a 32-bit int and converted back into a
                    // TELLAVOPlatform.
                    mission.CreatorPlatform = TELLAVOPlatformUtils.TELLAVOPlatformFromId(reader.GetInt32(2));
                    // Only the creator name is checked for DBNull; a null in any other column
                    // makes its typed getter throw.
                    if (!reader.IsDBNull(3))
                    {
                        mission.Creator = reader.GetString(3);
                    }
                    mission.CreatedDate = reader.GetDateTime(4);
                    mission.Version = reader.GetUInt32(5);

                    missions.Add(mission);
                }
            }
            return missions;
        }
        #endregion // IDataService Methods

        #region Private Helper Functions
        /// <summary>
        /// Builds the mission search query.
        /// </summary>
        private string CreateMissionSearchQueryString(string searchName, MissionSearchFilters filters)
        {
            // The inner subquery filters gta5mission_metadata by name and the optional filters,
            // then numbers revisions per PublicContentId with the newest UpdatedDate first.
            // Because filtering happens before numbering, HistoryIndex=1 is the newest revision
            // that matches, not always the newest overall. That row joins to the newest
            // PlayerAccount row per AccountId and platform on UserId and PlatformId. The inner
            // join drops missions that have no matching account row.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(
                @"SELECT AllUGC.PublicContentId, AllUGC.ContentName, AllUGC.PlatformId, pa.UserName, AllUGC.CreatedDate, AllUGC.Version ");
            queryBuilder.AppendFormat(
                @"FROM ( ");
            queryBuilder.AppendFormat(
                @"SELECT PublicContentId, ContentName, PlatformId, UserId, CreatedDate, Version, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            queryBuilder.AppendFormat(
                @"FROM {0}.gta5mission_metadata ", Conversion.UGCSchema());
            queryBuilder.AppendFormat(
                @"WHERE ContentName ILIKE '%{0}%' ", this.EscapeLiteral(this.EscapeUnderscores(searchName)));
            // A filter left null adds no condition; a filter that is set is cast to its int value
            // and ANDed onto the inner WHERE. filters itself must not be null.
            if (filters.MatchType != null)
            {
                queryBuilder.AppendFormat(
                    @"AND Data_Gen_Type={0} ", (int)filters.MatchType);
            }
            if (filters.MissionCategory != null)
            {
                queryBuilder.AppendFormat(
                    @"AND CategoryId={0} ", (int)filters.MissionCategory);
            }
            if (filters.PublishedOnly != null)
            {
                // True keeps only rows that have a PublishedDate and false only rows without one;
                // no trailing space is needed because the next fragment begins with the closing
                // parenthesis.
                queryBuilder.AppendFormat(
                    @"AND PublishedDate {0}", (filters.PublishedOnly.Value ? "IS NOT NULL" : "IS NULL"));
            }
            queryBuilder.AppendFormat(
                @") AS AllUGC ");
            queryBuilder.AppendFormat(
                @"INNER JOIN ( ");
            queryBuilder.AppendFormat(
                @"SELECT UserId, UserName, PlatformId, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY LastUpdatedDate DESC) AS HistoryIndex ");
            queryBuilder.AppendFormat(
                @"FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
            // Both HistoryIndex=1 tests sit in the ON clause, which for an inner join filters rows
            // the same way a WHERE would.
            queryBuilder.AppendFormat(
                @") pa ON AllUGC.UserId=pa.UserId AND AllUGC.PlatformId=pa.PlatformId AND AllUGC.HistoryIndex=1 AND pa.HistoryIndex=1;");

            return queryBuilder.ToString();
        }
        #endregion // Private Helper Functions

        #region Services

        public List<Country> GetCountries()
        {
            return this.ExecuteCommand<List<Country>>(session =>
            {
                return this.GetCountriesCommand(session);
            }, false);
        }

        #region Comamnds
        /// <summary>
        /// Reads Name and Code by position. The query has no ORDER BY or DISTINCT, so countries
        /// come back in whatever order and count the table yields.
        /// </summary>
        private List<Country> GetCountriesCommand(ISession session)
        {
            String query = String.Format(
                @"SELECT Name, Code FROM {0}.Country",
                    Conversion.SocialClubSchema());

            List<Country> countries = new List<Country>();
            using (VerticaDataReader reader = session.ExecuteQuery(query, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    Country country = new Country()
                    {
                        Name = reader.GetString(0),
                        Code = reader.GetString(1)
                    };

                    countries.Add(country);
                }
            }
            return (countries);
        }
        #endregion

        #endregion

        /// <summary>
        /// Puts a backslash before every underscore so ILIKE, whose default escape character is
        /// backslash, treats it as a literal rather than a single-character wildcard; a_b becomes
        /// a\_b. A null value throws NullReferenceException.
        /// </summary>
        private String EscapeUnderscores(string value)
        {
            return (value.Replace("_", "\\_"));
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal it is
        /// formatted into; O'Neil becomes O''Neil. Null passes through unchanged.
        /// </summary>
        private String EscapeLiteral(string value)
        {
            return (value == null ? value : value.Replace("'", "''"));
        }
    }

} // LORVIVIO.Statistics.VerticaServices.Service
