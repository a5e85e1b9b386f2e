/*
 * Builds a summary of user-created mission content by running a series of grouped SQL count
 * queries and merging their rows into one MissionContentSummary. Generate first loads per-type
 * counts and indexes them by match type, then attaches named breakdown lists (sub-type, max
 * players, radio station and several type-specific ones) to the matching entries. Every query
 * builder emits the same skeleton: a ROW_NUMBER subquery that keeps one row per content or root
 * content, an optional join to player accounts when creator handles are given, a type filter, and
 * the extra AND clauses from GetRestrictions. Breakdown rows whose type has no per-type entry are
 * dropped, so the per-type query must run before any breakdown is attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model;
using LORVIVIO.Statistics.Common.Model.UGC;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.UGC
{
    /// <summary>
    /// Exported as IVerticaReport so a MEF composition container can discover this report by
    /// contract type.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MissionContentSummaryReport : VerticaReportBase<MissionContentSummary, MissionContentParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Registers the report under its name constant with the base class; the class itself holds
        /// no per-call state.
        /// </summary>
        public MissionContentSummaryReport()
            : base(ReportNames.MissionContentSummaryReport)
        {
        }
        #endregion // Constructor(s)

        #region RODvertica.Report.Report Implementation
        /// <summary>
        /// Runs up to nine queries on one session in a fixed order. The per-type and overall
        /// max-player results fill the summary lists directly. The remaining results are grouped
        /// under string breakdown keys on each MissionTypeStat. Each query's column aliases (Type,
        /// SubType, MaxPlayers, RadioStationHash, Count, Key, Value, PiecesOfContent) match the
        /// property names of the row type it is retrieved as, so renaming either side breaks the
        /// mapping.
        /// </summary>
        protected override MissionContentSummary Generate(ISession session, MissionContentParams parameters)
        {
            // A new summary is built on each call, so results from separate runs never mix.
            MissionContentSummary summary = new MissionContentSummary();
            summary.MissionTypes.AddRange(
                session.RetrieveAll<MissionTypeStat>(new StringQuery(CreatePerTypeQuery(parameters))));
            summary.ContentPerPlayerCounts.AddRange(
                session.RetrieveAll<KeyValueStat<int, ulong>>(new StringQuery(CreatePerMaxPlayerQuery(parameters))));

            // ToDictionary throws on a duplicate key; the per-type query groups by Data_Gen_Type,
            // so each type should occur at most once. The dictionary holds the same
            // MissionTypeStat objects as summary.MissionTypes, so adding breakdowns through it
            // changes the returned summary.
            IDictionary<MatchType, MissionTypeStat> missionDictionary = 
                summary.MissionTypes.ToDictionary(item => item.Type);

            foreach (SubTypeStat stat in session.RetrieveAll<SubTypeStat>(new StringQuery(CreatePerSubTypeQuery(parameters))))
            {
                MissionTypeStat missionStat;
                // A sub-type row whose type has no per-type entry is skipped rather than creating
                // a new entry.
                if (!missionDictionary.TryGetValue(stat.Type, out missionStat))
                {
                    continue;
                }

                // The list is created on the first row for this type only, so a type with no
                // sub-type rows has no "Sub-Type" key at all rather than an empty list.
                if (!missionStat.Breakdowns.ContainsKey("Sub-Type"))
                {
                    missionStat.Breakdowns["Sub-Type"] = new List<KeyValueStat<string, ulong>>();
                }

                // GetSubTypeName turns the numeric sub-type into a label according to the owning
                // type, so the same number can get different labels under different types.
                missionStat.Breakdowns["Sub-Type"].Add(
                    new KeyValueStat<string, ulong>(GetSubTypeName(stat.Type, stat.SubType), stat.Count));
            }

            // Counts here are per type and max-player value, unlike ContentPerPlayerCounts, which
            // counts across all types.
            foreach (MaxPlayersStat stat in session.RetrieveAll<MaxPlayersStat>(new StringQuery(CreatePerTypeMaxPlayersQuery(parameters))))
            {
                MissionTypeStat missionStat;
                if (!missionDictionary.TryGetValue(stat.Type, out missionStat))
                {
                    continue;
                }

                if (!missionStat.Breakdowns.ContainsKey("Max Player Count"))
                {
                    missionStat.Breakdowns["Max Player Count"] = new List<KeyValueStat<string, ulong>>();
                }

                // A value of 8 gives the label "8 Players"; the value -1 is mapped to the fixed
                // label "Max Players" instead of "-1 Players".
                string label = String.Format("{0} Players", stat.MaxPlayers);
                if (stat.MaxPlayers == -1)
                {
                    label = "Max Players";
                }

                missionStat.Breakdowns["Max Player Count"].Add(
                    new KeyValueStat<string, ulong>(label, stat.Count));
            }

            foreach (RadioStationStat stat in session.RetrieveAll<RadioStationStat>(new StringQuery(CreateDefaultRadioStationQuery(parameters))))
            {
                MissionTypeStat missionStat;
                if (!missionDictionary.TryGetValue(stat.Type, out missionStat))
                {
                    continue;
                }

                if (!missionStat.Breakdowns.ContainsKey("Default Radio Station"))
                {
                    missionStat.Breakdowns["Default Radio Station"] = new List<KeyValueStat<string, ulong>>();
                }

                string radioStation;
                // Hashes missing from the caller-supplied lookup keep their number in the label,
                // so a hash of 12345 becomes "Unknown Radio Station (Hash: 12345)" and stays
                // distinct from other unknown hashes.
                if (!parameters.RadioStationLookup.TryGetValue(stat.RadioStationHash, out radioStation))
                {
                    radioStation = String.Format("Unknown Radio Station (Hash: {0})", stat.RadioStationHash);
                }
                missionStat.Breakdowns["Default Radio Station"].Add(
                    new KeyValueStat<string, ulong>(radioStation, stat.Count));
            }

            // Each type-specific breakdown runs its own extra query, and only when that type
            // already has a per-type entry; otherwise the query is not issued at all.
            MissionTypeStat missionStatistics;
            if (missionDictionary.TryGetValue(MatchType.MatchMission, out missionStatistics))
            {
                AddMissionContactBreakdown(session, parameters, missionStatistics);
            }

            MissionTypeStat gangAttackStatistics;
            if (missionDictionary.TryGetValue(MatchType.MatchGangAttack, out gangAttackStatistics))
            {
                AddGangAttackTimeOfDayBreakdown(session, parameters, gangAttackStatistics);
            }

            MissionTypeStat raceStatistics;
            if (missionDictionary.TryGetValue(MatchType.MatchRace, out raceStatistics))
            {
                AddRaceVehicleClassBreakdown(session, parameters, raceStatistics);
            }

            // Deathmatch entries get the "Vehicle Type" breakdown; the method name says race, but
            // its query filters on the deathmatch type.
            MissionTypeStat deathmatchStatistics;
            if (missionDictionary.TryGetValue(MatchType.MatchDeathmatch, out deathmatchStatistics))
            {
                AddRaceVehicleTypeBreakdown(session, parameters, deathmatchStatistics);
            }
            
            return summary;
        }

        /// <summary>
        /// Counts content pieces per Data_Gen_Type. The result rows become the MissionTypeStat
        /// entries that every later breakdown attaches to.
        /// </summary>
        private String CreatePerTypeQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_Type AS Type, COUNT(*) AS PiecesOfContent ");
            builder.AppendFormat("FROM (");
            // When LatestVersionsOnly is true, versions are grouped by RootContentId; when it is
            // false or null, by ContentId. HistoryIndex 1 is the row with the newest UpdatedDate
            // in each group. For example, three versions sharing one RootContentId collapse to a
            // single row when true, but stay three rows when grouped by their distinct ContentIds.
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            // The account join is added only when creator handles are given. GetRestrictions then
            // adds a filter on AllPlayerAccounts.UserName under the same condition, so the join
            // and that filter must stay in step or the alias will be missing.
            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                // The account subquery keeps one row per AccountId and PlatformId: the newest by
                // LastUpdatedDate, with CreatedDate used where LastUpdatedDate is null.
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            // Content rows without a type are excluded, since they could not be keyed in the type
            // dictionary.
            builder.Append("WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type IS NOT NULL ");
            // GetRestrictions is an iterator, so Any and String.Join each run it afresh; both
            // passes yield the same clauses because it depends only on the parameters.
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                // Clauses are joined with AND after the fixed WHERE conditions; the trailing space
                // keeps GROUP BY separated from the last clause.
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_Type;");
            return builder.ToString();
        }

        /// <summary>
        /// Counts content per max-player value across all types, with Key and Value aliases
        /// matching KeyValueStat&lt;int, ulong&gt;.
        /// </summary>
        private String CreatePerMaxPlayerQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_MaxPlayers AS Key, COUNT(*) AS Value ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            // Both the type and max-player columns must be non-null, so untyped content is left
            // out here just as it is in the per-type counts.
            builder.Append(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type IS NOT NULL AND Data_Gen_MaxPlayers IS NOT NULL ");
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_MaxPlayers;");
            return builder.ToString();
        }

        /// <summary>
        /// Counts content per type and sub-type for the types that GetSubTypeName can label.
        /// </summary>
        private String CreatePerSubTypeQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_Type AS Type, Data_Gen_Subtype AS SubType, COUNT(*) AS Count ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            // The enum values are cast to int and written into the SQL as literals. The three
            // types listed match the three named cases in GetSubTypeName, so rows from this query
            // never reach its "Unknown" fallback.
            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type IN ({0}, {1}, {2}) AND Data_Gen_Subtype IS NOT NULL ",
                (int)MatchType.MatchMission,
                (int)MatchType.MatchDeathmatch,
                (int)MatchType.MatchRace);

            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_Type, Data_Gen_Subtype;");
            return builder.ToString();
        }

        /// <summary>
        /// Counts content per type and max-player value; LTS is included here but has no sub-type
        /// breakdown.
        /// </summary>
        private String CreatePerTypeMaxPlayersQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_Type AS Type, Data_Gen_MaxPlayers AS MaxPlayers, COUNT(*) AS Count ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            // Four types are listed. Rows for a type with no per-type entry are still dropped
            // later in Generate.
            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type IN ({0}, {1}, {2}, {3}) AND Data_Gen_MaxPlayers IS NOT NULL ",
                (int)MatchType.MatchMission,
                (int)MatchType.MatchDeathmatch,
                (int)MatchType.MatchRace,
                (int)MatchType.MatchLTS);

            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_Type, Data_Gen_MaxPlayers;");
            return builder.ToString();
        }

        /// <summary>
        /// Counts content per type and music hash; the hash is turned into a label later through
        /// parameters.RadioStationLookup.
        /// </summary>
        private String CreateDefaultRadioStationQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_Type AS Type, Data_Gen_Music AS RadioStationHash, COUNT(*) AS Count ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            // Besides nulls, a music hash of 0 is excluded, so no label is ever produced for 0.
            // The type list differs from the other breakdowns: it includes VsMission and leaves
            // out plain missions.
            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type IN ({0}, {1}, {2}, {3}) AND Data_Gen_Music IS NOT NULL AND Data_Gen_Music != 0 ",
                (int)MatchType.MatchDeathmatch,
                (int)MatchType.MatchRace,
                (int)MatchType.MatchVsMission,
                (int)MatchType.MatchLTS);
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_Type, Data_Gen_Music;");
            return builder.ToString();
        }

        /// <summary>
        /// The "Contact" list is assigned unconditionally. A mission entry therefore always gets
        /// this key, possibly with an empty list, and any earlier list under the key is replaced.
        /// </summary>
        private void AddMissionContactBreakdown(ISession session, MissionContentParams parameters, MissionTypeStat missionStat)
        {
            missionStat.Breakdowns["Contact"] = new List<KeyValueStat<string, ulong>>();

            foreach (KeyValueStat<int, ulong> pair in session.RetrieveAll<KeyValueStat<int, ulong>>(new StringQuery(CreateMissionContactQuery(parameters))))
            {
                // Each numeric contact key is turned into a display string by
                // Conversion.ConvertCharacterContact before it is stored.
                missionStat.Breakdowns["Contact"].Add(
                    new KeyValueStat<string, ulong>(Conversion.ConvertCharacterContact(pair.Key), pair.Value));
            }
        }

        /// <summary>
        /// Counts mission-type content per character contact; contact 0 and null are excluded.
        /// </summary>
        private String CreateMissionContactQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_CharacterContact AS Key, COUNT(*) AS Value ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type = {0} AND Data_Gen_CharacterContact IS NOT NULL AND Data_Gen_CharacterContact != 0 ",
                (int)MatchType.MatchMission);
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_CharacterContact;");
            return builder.ToString();
        }

        /// <summary>
        /// Keys are read as uint bitsets and turned into a time-of-day value whose friendly name
        /// becomes the label. Two different bitsets that convert to the same value yield two
        /// entries with the same label.
        /// </summary>
        private void AddGangAttackTimeOfDayBreakdown(ISession session, MissionContentParams parameters, MissionTypeStat gangAttackStat)
        {
            gangAttackStat.Breakdowns["Time of Day"] = new List<KeyValueStat<string, ulong>>();

            foreach (KeyValueStat<uint, ulong> pair in session.RetrieveAll<KeyValueStat<uint, ulong>>(new StringQuery(CreateGangAttackTimeOfDayQuery(parameters))))
            {
                String name = TimeOfDayUtils.ConvertBitsetToTimeOfDay(pair.Key).GetFriendlyNameValue();
                gangAttackStat.Breakdowns["Time of Day"].Add(
                    new KeyValueStat<string, ulong>(name, pair.Value));
            }
        }

        /// <summary>
        /// Counts gang-attack content grouped by its launch-times bitset.
        /// </summary>
        private String CreateGangAttackTimeOfDayQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_LaunchTimes AS Key, COUNT(*) AS Value ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type = {0} AND Data_Rule_TimeOfDay IS NOT NULL ",
                (int)MatchType.MatchGangAttack);
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_LaunchTimes;");
            return builder.ToString();
        }

        /// <summary>
        /// Race entries get a "Vehicle Class" list. Each integer class key is converted to a
        /// vehicle class, and that class's friendly name becomes the label.
        /// </summary>
        private void AddRaceVehicleClassBreakdown(ISession session, MissionContentParams parameters, MissionTypeStat raceStat)
        {
            raceStat.Breakdowns["Vehicle Class"] = new List<KeyValueStat<string, ulong>>();

            foreach (KeyValueStat<int, ulong> pair in session.RetrieveAll<KeyValueStat<int, ulong>>(new StringQuery(CreateRaceVehicleClassQuery(parameters))))
            {
                String name = VehicleClassUtils.ConvertToVehicleClass(pair.Key).GetFriendlyNameValue();
                raceStat.Breakdowns["Vehicle Class"].Add(
                    new KeyValueStat<string, ulong>(name, pair.Value));
            }
        }

        /// <summary>
        /// Counts race-type content per race class value; only rows with a non-null class are
        /// counted.
        /// </summary>
        private String CreateRaceVehicleClassQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Race_RaceClass AS Key, COUNT(*) AS Value ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type = {0} AND Data_Race_RaceClass IS NOT NULL ",
                (int)MatchType.MatchRace);
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Race_RaceClass;");
            return builder.ToString();
        }

        /// <summary>
        /// The parameter is the deathmatch entry passed by Generate; each vehicle-models key is
        /// converted to a deathmatch vehicle type, and its friendly name becomes the label.
        /// </summary>
        private void AddRaceVehicleTypeBreakdown(ISession session, MissionContentParams parameters, MissionTypeStat deathmatchStat)
        {
            deathmatchStat.Breakdowns["Vehicle Type"] = new List<KeyValueStat<string, ulong>>();

            foreach (KeyValueStat<int, ulong> pair in session.RetrieveAll<KeyValueStat<int, ulong>>(new StringQuery(CreateDeathmatchVehicleTypeQuery(parameters))))
            {
                String name = DeathmatchVehicleTypeUtils.ConvertToDeathmatchVehicleType(pair.Key).GetFriendlyNameValue();
                deathmatchStat.Breakdowns["Vehicle Type"].Add(
                    new KeyValueStat<string, ulong>(name, pair.Value));
            }
        }
        
        /// <summary>
        /// Counts deathmatch-type content grouped by its vehicle-models value.
        /// </summary>
        private String CreateDeathmatchVehicleTypeQuery(MissionContentParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Data_Gen_VehicleModels AS Key, COUNT(*) AS Value ");
            builder.AppendFormat("FROM (");
            builder.AppendFormat(
                "SELECT *, ROW_NUMBER() OVER(PARTITION BY {0} ORDER BY UpdatedDate DESC) AS HistoryIndex ",
                parameters.LatestVersionsOnly == true ? "RootContentId" : "ContentId");
            builder.AppendFormat("FROM ugc.gta5mission_metadata ");
            builder.AppendFormat(") AS AllMissions ");

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                builder.AppendFormat("INNER JOIN (");
                builder.AppendFormat(
                    "SELECT UserName, UserId, PlatformId, " +
                        "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                builder.AppendFormat("FROM SocialClub.PlayerAccount ");
                builder.AppendFormat(") AS AllPlayerAccounts ");
                builder.AppendFormat(
                    "ON AllPlayerAccounts.HistoryIndex=1 AND " +
                        "AllMissions.UserId=AllPlayerAccounts.UserId AND " +
                        "AllMissions.PlatformId=AllPlayerAccounts.PlatformId ");
            }

            builder.AppendFormat(
                "WHERE AllMissions.HistoryIndex=1 AND Data_Gen_Type = {0} AND Data_Gen_VehicleModels IS NOT NULL ",
                (int)MatchType.MatchDeathmatch);
            IEnumerable<String> restrictions = this.GetRestrictions(parameters);
            if (restrictions.Any())
            {
                builder.AppendFormat("AND {0} ", String.Join(" AND ", restrictions));
            }
            builder.AppendFormat("GROUP BY Data_Gen_VehicleModels;");
            return builder.ToString();
        }

        /// <summary>
        /// Yields between zero and six SQL predicates, one per optional filter that is set; callers
        /// join them with AND. The predicates refer to the AllMissions and AllPlayerAccounts
        /// aliases, so they are valid only inside the query skeleton used above.
        /// </summary>
        private IEnumerable<String> GetRestrictions(MissionContentParams restrictionParams)
        {
            // Category enum values are written as integers, so two categories give a clause such
            // as "AllMissions.CategoryId IN (1, 4)".
            if (restrictionParams.MissionCategories.Any())
            {
                yield return String.Format(
                    "AllMissions.CategoryId IN ({0})",
                    String.Join(", ", restrictionParams.MissionCategories.Select(item => (int)item)));
            }

            // With both bounds set, BETWEEN includes both ends; with only one set, an open-ended
            // >= or <= clause is used; with neither set, no date clause is added. The "u" format
            // writes each date in the sortable form "yyyy-MM-dd HH:mm:ssZ" inside quotes.
            if (restrictionParams.MissionCreatedStart != null && restrictionParams.MissionCreatedEnd != null)
            {
                yield return String.Format(
                    "AllMissions.CreatedDate BETWEEN '{0}' AND '{1}'",
                    restrictionParams.MissionCreatedStart.Value.ToString("u"),
                    restrictionParams.MissionCreatedEnd.Value.ToString("u"));
            }
            else if (restrictionParams.MissionCreatedStart != null)
            {
                yield return String.Format(
                    "AllMissions.CreatedDate >= '{0}'",
                    restrictionParams.MissionCreatedStart.Value.ToString("u"));
            }
            else if (restrictionParams.MissionCreatedEnd != null)
            {
                yield return String.Format(
                    "AllMissions.CreatedDate <= '{0}'",
                    restrictionParams.MissionCreatedEnd.Value.ToString("u"));
            }

            // A nullable flag with three states: null adds no clause, true keeps only content with
            // a PublishedDate, and false keeps only content without one.
            if (restrictionParams.MissionPublishedOnly != null)
            {
                yield return String.Format(
                    "AllMissions.PublishedDate {0}",
                    restrictionParams.MissionPublishedOnly.Value ? "IS NOT NULL" : "IS NULL");
            }

            if (restrictionParams.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                // Only the handle part (Item1) of each pair is used. Single quotes are doubled so
                // each handle stays one SQL string literal; the handles "ab" and "c'd" become IN
                // ('ab', 'c''d').
                yield return String.Format(
                    "AllPlayerAccounts.UserName IN ('{0}')",
                    String.Join(
                        "', '",
                        restrictionParams.MissionCreatorGamerHandlePlatformPairs.Select(
                            item => item.Item1 == null ? null : item.Item1.Replace("'", "''"))));
            }

            // This flag also picks the ROW_NUMBER partition column in every query. Here true keeps
            // rows whose LatestVersionContentId equals their own ContentId, false keeps the
            // others, and null adds no clause.
            if (restrictionParams.LatestVersionsOnly != null)
            {
                yield return String.Format(
                    "AllMissions.LatestVersionContentId {0} ContentId",
                    restrictionParams.LatestVersionsOnly.Value ? "=" : "!=");
            }
            
            // True keeps only rows with a DeletedDate, false keeps only rows without one, and null
            // applies no deletion filter.
            if (restrictionParams.IncludeDeleted != null)
            {
                yield return String.Format(
                    "AllMissions.DeletedDate {0}",
                    restrictionParams.IncludeDeleted.Value ? "IS NOT NULL" : "IS NULL");
            }
        }

        /// <summary>
        /// Chooses the converter by type because the numeric sub-type values are read differently
        /// for missions, races and deathmatches. Any other type gets the label "Unknown".
        /// </summary>
        private String GetSubTypeName(MatchType type, Int32 subType)
        {
            switch (type)
            {
                case MatchType.MatchMission:
                    return Conversion.ConvertToMissionSubType(subType);
                case MatchType.MatchRace:
                    return Conversion.ConvertToRaceSubType(subType);
                case MatchType.MatchDeathmatch:
                    return Conversion.ConvertToDeathmatchSubType(subType);
                default:
                    return "Unknown";
            }
        }
        #endregion // RODvertica.Report.Report Implementation

        #region Inner Classes
        /// <summary>
        /// Row shape for the per-sub-type query; its property names must match that query's column
        /// aliases.
        /// </summary>
        private class SubTypeStat
        {
            public MatchType Type { get; set; }
            public Int32 SubType { get; set; }
            public UInt64 Count { get; set; }
        }
        
        /// <summary>
        /// Row shape for the per-type max-player query; MaxPlayers is signed so that -1 can be read
        /// and given its own label.
        /// </summary>
        private class MaxPlayersStat
        {
            public MatchType Type { get; set; }
            public Int32 MaxPlayers { get; set; }
            public UInt64 Count { get; set; }
        }

        /// <summary>
        /// Row shape for the radio-station query; RadioStationHash is the key looked up in
        /// parameters.RadioStationLookup.
        /// </summary>
        private class RadioStationStat
        {
            public MatchType Type { get; set; }
            public Int32 RadioStationHash { get; set; }
            public UInt64 Count { get; set; }
        }
        #endregion // Inner Classes
    } // MissionContentSummaryReport
}
