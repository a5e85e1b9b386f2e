/*
 * Builds one character's hour-by-hour report of cash earned and spent, XP, rank, and match and
 * hold-up entries from several SQL queries against Vertica. Generate calls each Get* reader in a
 * fixed order, and every reader builds its SQL with a matching Create* method and yields rows
 * lazily from the shared connection. Generate folds each row into a SortedDictionary keyed by
 * playing-time hour, creating a bucket the first time an hour appears. Most queries share one
 * WHERE clause from GetRestrictions, which filters by gamer handle, character slot, character id
 * and an optional build version. The rank carry-forward runs after the rank rows and before the
 * give, receive and match rows, so its result depends on that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;
using System.Data;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Exported to MEF as IVerticaReport so a composition container can discover this report.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class PerUserCashReport : VerticaReportBase<PerUserHourlyCashStat, MPUserHourlyParams>
    {
        /// <summary>
        /// Registers the report with the base class under its report name.
        /// </summary>
        public PerUserCashReport()
            : base(ReportNames.PerUserMPHourlyCashReport)
        {
        }

        /// <summary>
        /// Lets each source add rows to the shared hourly buckets, then copies the buckets into the
        /// result. Every foreach finishes reading its result set before the next query starts,
        /// because each Get* method is an iterator that runs its command only when it is
        /// enumerated.
        /// </summary>
        protected override PerUserHourlyCashStat Generate(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            // A sorted map, so Values come back in ascending hour order, which both the rank
            // carry-forward and the final Data list rely on.
            IDictionary<uint, HourlyCashStat> hourlyStats = new SortedDictionary<uint, HourlyCashStat>();

            // Add Earned Stats
            foreach (HourlyCashStatDetail earnStat in GetCashEarnedStats(conn, parameters))
            {
                // PlayingTime is in milliseconds, and integer division by 3,600,000 gives the
                // whole hour, e.g. 7,500,000 ms / 3,600,000 = 2, so the row lands in hour 2.
                uint hour = earnStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                // Earn rows go to the earned side of the hour's bucket.
                stat.AddCashEarnedDetail(earnStat);
            }   

            // Add Spent Stats
            foreach (HourlyCashStatDetail spendStat in GetCashSpentStats(conn, parameters))
            {
                uint hour = spendStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                // Spend rows go to the spent side, using the same hour bucketing as the earn loop.
                stat.AddCashSpentDetail(spendStat);
            }

            // Add Experience Stats
            foreach (HourlyCashStatDetail exStat in GetExperienceStats(conn, parameters))
            {
                // XP rows whose PlayingTime was NULL keep the default 0 and so fall into hour 0.
                uint hour = exStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                stat.AddXPEarnedDetail(exStat);
            }

            // Add Rank Stats
            foreach (RankStat rankStat in GetRankStats(conn, parameters))
            {
                HourlyCashStat stat;
                // RankStat.Hour is already an hour number, because CreateRankQuery floors
                // PlayingTime / 3600000 in SQL, so it matches the C# bucket keys without further
                // division.
                if (!hourlyStats.TryGetValue(rankStat.Hour, out stat))
                {
                    stat = new HourlyCashStat(rankStat.Hour, 1);
                    hourlyStats[rankStat.Hour] = stat;
                }
                // Each hour has at most one rank row because the query groups by hour and takes
                // MAX(Rank).
                stat.Rank = rankStat.Rank;
            }
            
            // Ensure all the ranks are set correctly - this is for times when we have no rank stats at all
            {
                // Carries the last known rank forward through hours that have no rank row, in
                // ascending hour order. For example, hours 0,1,2,3 with ranks 0,5,0,7 become
                // 0,5,5,7, and leading hours before the first rank stay 0.
                float rank = 0;
                foreach (HourlyCashStat stat in hourlyStats.Values)
                {
                    // Only a rank of zero counts as unset. A bucket that already holds a rank
                    // keeps it and becomes the new value to carry.
                    if (stat.Rank == 0)
                    {
                        stat.Rank = rank;
                    }
                    // Runs for every bucket, so a filled-in rank is carried on to the next bucket
                    // as well.
                    rank = stat.Rank;
                }
            }

            // Add more items for Cash/XP
            foreach (HourlyCashStatDetail giveStat in GetGiveStats(conn, parameters, "PURCH"))
            {
                // Buckets created from here on come after the rank pass, so a new hour first seen
                // in give, receive or match data keeps rank 0.
                uint hour = giveStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                // PURCH rows count as cash earned. Their Action is the table suffix, set in
                // GetGiveStats.
                stat.AddCashEarnedDetail(giveStat);
            }

            // GIVE and GIVE_JOB rows read the tables where this character is the sender, so both
            // count as cash spent.
            foreach (HourlyCashStatDetail giveStat in GetGiveStats(conn, parameters, "GIVE"))
            {
                uint hour = giveStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                stat.AddCashSpentDetail(giveStat);
            }

            // Same handling as GIVE but for the GIVE_JOB table, again booked as spent.
            foreach (HourlyCashStatDetail giveStat in GetGiveStats(conn, parameters, "GIVE_JOB"))
            {
                uint hour = giveStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                stat.AddCashSpentDetail(giveStat);
            }

            // Reads the same GIVE table, but the account join matches the recipient, so these rows
            // are gifts this handle received. They are booked as earned and labelled RECEIVE.
            foreach (HourlyCashStatDetail receiveStat in GetReceiveStats(conn, parameters, "GIVE", "RECEIVE"))
            {
                uint hour = receiveStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                stat.AddCashEarnedDetail(receiveStat);
            }

            // Job gifts received by this handle, labelled RECEIVE_JOB and booked as earned.
            foreach (HourlyCashStatDetail receiveStat in GetReceiveStats(conn, parameters, "GIVE_JOB", "RECEIVE_JOB"))
            {
                uint hour = receiveStat.PlayingTime / (1000 * 60 * 60);
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(hour, out stat))
                {
                    stat = new HourlyCashStat(hour, 1);
                    hourlyStats[hour] = stat;
                }
                stat.AddCashEarnedDetail(receiveStat);
            }

            // Add dm/survival stats
            {
                // Post-match rows are read first and job rows are appended after them, so within
                // an hour the post-match entries are added to the bucket before the job entries.
                IList<MatchStat> matchStats = 
                    GetMatchStats(conn, parameters, false).ToList();
                matchStats.AddRange(GetMatchStats(conn, parameters, true));
                foreach (MatchStat matchStat in matchStats)
                {
                    HourlyCashStat stat;
                    if (!hourlyStats.TryGetValue(matchStat.Hour, out stat))
                    {
                        stat = new HourlyCashStat(matchStat.Hour, 1);
                        hourlyStats[matchStat.Hour] = stat;
                    }

                    // Fully qualified because inside this class the simple name MatchStat resolves
                    // to the private nested row class, not the model type stored on the bucket.
                    LORVIVIO.Statistics.Common.Model.Telemetry.MatchStat match = new LORVIVIO.Statistics.Common.Model.Telemetry.MatchStat();
                    match.UGCIdentifier = matchStat.UGCIdentifier;
                    match.Name = matchStat.MatchName;
                    match.Creator = matchStat.MatchCreator;
                    match.CreatorPlatform = matchStat.MatchCreatorPlatform;
                    // Type is the string form of the numeric match type, or null when it was never
                    // set.
                    match.Type = (matchStat.MatchType != null ? matchStat.MatchType.ToString() : null);
                    match.Timestamp = matchStat.Timestamp;
                    match.BuildVersion = matchStat.Version;
                    match.XPEarned = matchStat.Experience;
                    match.CashEarned = matchStat.CashEarned;
                    match.Result = matchStat.Result;
                    match.MaxSurvivalWave = matchStat.MaxSurvivalWave;
                    match.Rank = matchStat.Rank;
                    match.Players = matchStat.Players;

                    // Job-only fields (Result, MaxSurvivalWave, Rank, Players) are copied as well.
                    // Post-match rows carry JobResult.Abandoned and zeros there.
                    stat.AddMatchStat(match);
                }
            }

            // Hold up stats
            foreach (MatchStat matchStat in GetHoldUpStats(conn, parameters))
            {
                // Hold-up rows already carry an hour number computed in GetHoldUpStats, so they
                // are bucketed like match rows.
                HourlyCashStat stat;
                if (!hourlyStats.TryGetValue(matchStat.Hour, out stat))
                {
                    stat = new HourlyCashStat(matchStat.Hour, 1);
                    hourlyStats[matchStat.Hour] = stat;
                }

                // Only name, time, build, XP and cash are copied for hold-ups. Identifier,
                // creator, type and job fields stay at their defaults.
                LORVIVIO.Statistics.Common.Model.Telemetry.MatchStat match = new LORVIVIO.Statistics.Common.Model.Telemetry.MatchStat();
                match.Name = matchStat.MatchName;
                match.Timestamp = matchStat.Timestamp;
                match.BuildVersion = matchStat.Version;
                match.XPEarned = matchStat.Experience;
                match.CashEarned = matchStat.CashEarned;

                stat.AddMatchStat(match);
            }

            // Identity fields are copied straight from the request parameters, not read from any
            // query.
            PerUserHourlyCashStat result = new PerUserHourlyCashStat(
                parameters.GamerHandle,
                parameters.Platform,
                parameters.CharacterSlot,
                parameters.CharacterId);
            // Buckets are appended in ascending hour. Hours with no data at all are absent rather
            // than zero-filled.
            result.Data.AddRange(hourlyStats.Values);
            return result;
        }

        /// <summary>
        /// Column indices must match the SELECT order in CreateEarnSqlQueryString: time, timestamp,
        /// action, category, amount, build.
        /// </summary>
        private IEnumerable<HourlyCashStatDetail> GetCashEarnedStats(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateEarnSqlQueryString(parameters);

            // Runs only when the caller starts enumerating, because this method is an iterator.
            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                HourlyCashStatDetail stat = new HourlyCashStatDetail();
                stat.PlayingTime = dr.GetUInt32(0);
                stat.Timestamp = dr.GetDateTime(1);
                stat.Action = dr.GetString(2);

                // Category may be NULL in the table, and in that case the detail's Category is
                // left unset.
                if (dr[3] != DBNull.Value)
                {
                    stat.Category = dr.GetString(3);
                }

                stat.Amount = dr.GetUInt32(4);
                stat.BuildVersion = dr.GetUInt32(5);
              
                yield return stat;
            }
        }

        /// <summary>
        /// Joins earn rows to their submission header under the alias h, because the shared
        /// restrictions and the build column refer to h.
        /// </summary>
        private String CreateEarnSqlQueryString(MPUserHourlyParams parameters)
        {
            // The platform's schema string prefixes every table name in the query.
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT e.PlayingTime, e.DateTime, e.Action, e.Category, e.Amount, h.ver ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Online_EARN e ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=e.SubmissionId ", schemaName));
            // Restrictions filter on pa.UserName, so the query needs the player-account join that
            // this call adds for the pa alias.
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "e", null);
            // Orders by PlayingTime, so details reach each bucket in time order.
            sb.Append("ORDER BY e.PlayingTime;");

            return sb.ToString();
        }

        /// <summary>
        /// Writes a WHERE clause joined with AND and ending in a space, so callers can append ORDER
        /// BY, GROUP BY or further AND terms directly after it.
        /// </summary>
        private void AddRestrictions(
            StringBuilder sb, 
            MPUserHourlyParams parameters, 
            string tableAlias, 
            IEnumerable<string> additionalRestrictions = null)
        {
            // GetRestrictions always yields at least three clauses, so the WHERE keyword is always
            // written.
            IEnumerable<String> restrictions = GetRestrictions(parameters, tableAlias);
            if (additionalRestrictions != null)
            {
                // Union removes duplicates by value, so an extra clause identical to one from
                // GetRestrictions, such as the build-version test added in CreateJobQuery, appears
                // only once.
                restrictions = restrictions.Union(additionalRestrictions);
            }

            // Any forces the lazy sequence once, and String.Join enumerates it again. Both passes
            // yield the same clauses because they depend only on the parameters.
            if (restrictions.Any())
            {
                sb.AppendFormat("WHERE {0} ", String.Join(" AND ", restrictions));
            }
        }

        /// <summary>
        /// Every clause names the aliases pa and h directly and ignores tableAlias, so each query
        /// that uses these restrictions must expose exactly those aliases.
        /// </summary>
        private IEnumerable<string> GetRestrictions(MPUserHourlyParams parameters, string tableAlias)
        {
            // A null handle becomes an empty string, and single quotes are doubled so the value
            // stays inside the SQL string literal.
            String gamerHandle = (parameters.GamerHandle ?? String.Empty).Replace("'", "''");
            yield return String.Format("pa.UserName = '{0}'", gamerHandle);
            // Slot and id are numeric and formatted without quotes.
            yield return String.Format("h.cid = {0}", parameters.CharacterSlot);
            yield return String.Format("h.mp = {0}", parameters.CharacterId);

            // The build filter is added only when a build version was requested. Otherwise all
            // builds are included.
            if (parameters.BuildVersion != null)
            {
                yield return String.Format("h.ver = {0}", parameters.BuildVersion);
            }
        }

        /// <summary>
        /// Same column layout and NULL-category handling as GetCashEarnedStats, reading from
        /// CreateSpendSqlQueryString.
        /// </summary>
        private IEnumerable<HourlyCashStatDetail> GetCashSpentStats(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateSpendSqlQueryString(parameters);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                HourlyCashStatDetail stat = new HourlyCashStatDetail();
                stat.PlayingTime = dr.GetUInt32(0);
                stat.Timestamp = dr.GetDateTime(1);
                stat.Action = dr.GetString(2);

                if (dr[3] != DBNull.Value)
                {
                    stat.Category = dr.GetString(3);
                }

                stat.Amount = dr.GetUInt32(4);
                stat.BuildVersion = dr.GetUInt32(5);
                yield return stat;
            }
        }

        /// <summary>
        /// Mirrors the earn query on the SPEND table, with alias s, and orders by PlayingTime.
        /// </summary>
        private String CreateSpendSqlQueryString(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT s.PlayingTime, s.DateTime, s.Action, s.Category, s.Amount, h.ver ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND s ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=s.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "s", null);
            sb.Append("ORDER BY s.PlayingTime;");

            return sb.ToString();
        }

        /// <summary>
        /// Reads one (hour, max rank) pair per hour from CreateRankQuery.
        /// </summary>
        private IEnumerable<RankStat> GetRankStats(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateRankQuery(parameters);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                RankStat stat = new RankStat();
                stat.Hour = dr.GetUInt32(0);
                // The rank is read as an unsigned integer and later assigned to the bucket's Rank.
                stat.Rank = dr.GetUInt32(1);
                yield return stat;
            }
        }

        /// <summary>
        /// 3600000 is the same 1000 * 60 * 60 used in Generate, so SQL hours and C# hours bucket
        /// alike.
        /// </summary>
        private String CreateRankQuery(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT FLOOR(r.PlayingTime / 3600000) AS Hour, MAX(r.Rank) AS Rank ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5_RANK_UP r ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=r.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "r", null);
            // GROUP BY Hour with MAX(Rank) keeps the highest rank reached within each hour.
            sb.Append("GROUP BY Hour;");

            return sb.ToString();
        }

        /// <summary>
        /// The column order follows CreateExperienceSqlQueryString, where AwardType fills the
        /// Action slot.
        /// </summary>
        private IEnumerable<HourlyCashStatDetail> GetExperienceStats(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateExperienceSqlQueryString(parameters);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                HourlyCashStatDetail stat = new HourlyCashStatDetail();
                // Only PlayingTime is checked for NULL here. Category is read without a check.
                if (dr[0] != DBNull.Value)
                {
                    stat.PlayingTime = dr.GetUInt32(0);
                }

                stat.Timestamp = dr.GetDateTime(1);
                stat.Action = dr.GetString(2);
                stat.Category = dr.GetString(3);
                stat.Amount = dr.GetUInt32(4);
                stat.BuildVersion = dr.GetUInt32(5);

                yield return stat;
            }
        }

        /// <summary>
        /// Mirrors the earn query on the AWARD_XP table, with alias xp.
        /// </summary>
        private String CreateExperienceSqlQueryString(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT xp.PlayingTime, xp.DateTime, xp.AwardType, xp.Category, xp.Amount, h.ver ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Online_AWARD_XP xp ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=xp.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "xp", null);
            // There is no ORDER BY, so XP details reach their buckets in whatever order Vertica
            // returns them.
            sb.Append(";");

            return sb.ToString();
        }

        /// <summary>
        /// Reads one GIVE-style table, selected by its name suffix. These tables have no action or
        /// category column, so column 2 is the amount.
        /// </summary>
        private IEnumerable<HourlyCashStatDetail> GetGiveStats(VerticaConnection conn, MPUserHourlyParams parameters, string table)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateGiveQuery(parameters, table);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                HourlyCashStatDetail stat = new HourlyCashStatDetail();
                stat.PlayingTime = dr.GetUInt32(0);
                stat.Timestamp = dr.GetDateTime(1);
                // The table suffix doubles as the action label, e.g. "PURCH" or "GIVE".
                stat.Action = table;
                stat.Amount = dr.GetUInt32(2);
                stat.BuildVersion = dr.GetUInt32(3);
                yield return stat;
            }
        }

        /// <summary>
        /// The table argument is spliced into the table name Telemetry_Gta5Online_{table}, so it
        /// must be one of the fixed suffixes passed by Generate.
        /// </summary>
        private String CreateGiveQuery(MPUserHourlyParams parameters, string table)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT g.PlayingTime, g.DateTime, g.Amount, h.ver ");
            // AppendFormat with two arguments fills both the schema and the suffix.
            sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} g ", schemaName, table);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=g.SubmissionId ", schemaName);
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "g", null);
            sb.Append("ORDER BY g.PlayingTime;");

            return sb.ToString();
        }

        /// <summary>
        /// Like GetGiveStats, but the action label is passed separately from the table, so RECEIVE
        /// rows can be read from the GIVE table.
        /// </summary>
        private IEnumerable<HourlyCashStatDetail> GetReceiveStats(
            VerticaConnection conn, MPUserHourlyParams parameters, string table, string action)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateReceiveQuery(parameters, table);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                HourlyCashStatDetail stat = new HourlyCashStatDetail();
                stat.PlayingTime = dr.GetUInt32(0);
                stat.Timestamp = dr.GetDateTime(1);
                // The label comes from the caller, not from the table name.
                stat.Action = action;
                stat.Amount = dr.GetUInt32(2);
                stat.BuildVersion = dr.GetUInt32(3);
                yield return stat;
            }
        }

        /// <summary>
        /// Differs from CreateGiveQuery only in the account join, which selects the recipient
        /// instead of the submitting account.
        /// </summary>
        private String CreateReceiveQuery(MPUserHourlyParams parameters, string table)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT g.PlayingTime, g.DateTime, g.Amount, h.ver ");
            sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} g ", schemaName, table);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=g.SubmissionId ", schemaName);
            // The custom join binds pa to g.ToUserId, so the pa.UserName restriction picks gifts
            // sent to this handle.
            AddCustomPlayerAccountJoin(sb, parameters.Platform);
            AddRestrictions(sb, parameters, "g", null);
            sb.Append("ORDER BY g.PlayingTime;");

            return sb.ToString();
        }

        /// <summary>
        /// Adds a pa subquery over player accounts for one platform, joined on the recipient column
        /// of a table aliased g. It can only be used after a FROM that defines g.
        /// </summary>
        protected void AddCustomPlayerAccountJoin(StringBuilder sb, TELLAVOPlatform platform)
        {
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            // ROW_NUMBER numbers each account's history newest first, so HistoryIndex 1 is the
            // latest row per AccountId and PlatformId.
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY LastUpdatedDate DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
            sb.AppendFormat("WHERE PlatformId={0} ", TELLAVOPlatformUtils.PlatformToTellavoId(platform));
            // Keeping only HistoryIndex 1 joins each recipient to its most recent account row.
            sb.AppendFormat(") pa ON pa.HistoryIndex=1 AND pa.UserId=g.ToUserId ");
        }

        /// <summary>
        /// Reads either the post-match query or the job query. Both return the same first twelve
        /// columns, so one reader serves both, and the job query adds four more.
        /// </summary>
        private IEnumerable<MatchStat> GetMatchStats(
            VerticaConnection conn, MPUserHourlyParams parameters, bool useJobs)
        {
            VerticaCommand command = conn.CreateCommand();
            // useJobs selects the query and also whether columns 12 to 15 are read below.
            if (useJobs)
            {
                command.CommandText = CreateJobQuery(parameters);
            }
            else
            {
                command.CommandText = CreateMatchSqlQueryString(parameters);
            }

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                MatchStat stat = new MatchStat();
                // Column 0, the gamer handle, is only used for joins in SQL and is not read.
                stat.Hour = dr.GetUInt32(1);
                stat.Experience = dr.GetUInt32(2);
                stat.CashEarned = dr.GetInt32(3);
                stat.Timestamp = dr.GetDateTime(4);
                stat.Version = dr.GetUInt32(5);
                stat.MatchType = dr.GetInt32(6);

                // Column 9 is the UGC name, which is present only when the LEFT JOIN to UGC
                // metadata found a match on column 8.
                if (dr[9] != DBNull.Value) // UGC Mission
                {
                    stat.MatchName = dr.GetString(9);
                    if (dr[8] != DBNull.Value)
                    {
                        stat.UGCIdentifier = dr.GetString(8);
                    }
                    if (dr[10] != DBNull.Value)
                    {
                        stat.MatchCreator = dr.GetString(10);
                    }
                    if (dr[11] != DBNull.Value)
                    {
                        stat.MatchCreatorPlatform = 
                            TELLAVOPlatformUtils.TELLAVOPlatformFromId(dr.GetInt32(11));
                    }
                }
                else // Unknown mission
                {
                    // Without UGC metadata, column 7 is the creator from the match row, and column
                    // 8 (the raw identifier) is shown as the name.
                    if (dr[7] != DBNull.Value)
                    {
                        stat.MatchCreator = dr.GetString(7);
                    }
                    if (dr[8] != DBNull.Value)
                    {
                        stat.MatchName = dr.GetString(8);
                    }
                }

                // Only the job query has columns 12 to 15. Result defaults in SQL to 6 when NULL.
                if (useJobs)
                {
                    stat.Result = (JobResult)dr.GetInt32(12);
                    stat.MaxSurvivalWave = dr.GetUInt32(13);
                    stat.Rank = dr.GetUInt32(14);
                    stat.Players = dr.GetUInt32(15);
                }
                else
                {
                    // Post-match rows have no result column and are all marked Abandoned.
                    stat.Result = JobResult.Abandoned;
                }

                yield return stat;
            }
        }

        /// <summary>
        /// Pairs post-match rows with session-match-ended rows for the same handle on the shared
        /// header column, then LEFT JOINs UGC metadata by mission identifier.
        /// </summary>
        private String CreateMatchSqlQueryString(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("PostMatchStats.GamerHandle AS GamerHandle, ");
            sb.Append("PostMatchStats.Hour AS Hour, ");
            sb.Append("PostMatchStats.Experience AS xp, ");
            sb.Append("PostMatchStats.Cash AS Cash, ");
            sb.Append("PostMatchStats.Timestamp AS Timestamp, ");
            sb.Append("PostMatchStats.Version AS Version, ");
            sb.Append("MatchStats.mt AS MatchType, ");
            sb.Append("MatchStats.mc AS MatchCreator, ");
            sb.Append("MatchStats.mid AS MatchName, ");
            sb.Append("UGCInfo.UGCName AS UGCName, ");
            sb.Append("UGCInfo.CreatorName AS CreatorName, ");
            sb.Append("UGCInfo.CreatorPlatform AS CreatorPlatform ");
            sb.Append("FROM (");
            sb.Append("SELECT ");
            sb.Append("pa.UserName AS GamerHandle, ");
            sb.Append("pmb.DateTime AS Timestamp, ");
            // Converts milliseconds to an hour in SQL with the same 3600000 divisor used in
            // Generate.
            sb.Append("FLOOR(pmb.playingTime / 3600000) AS Hour, ");
            sb.Append("pmb.xp AS Experience, ");
            sb.Append("pmb.cash AS Cash, ");
            sb.Append("h.mid AS hmid, ");
            sb.Append("h.ver AS Version ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5_POST_MATCH_BLOB pmb ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=pmb.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            // Writes this subquery's WHERE with the extra not-NULL and build clauses.
            AddCustomMatchRestrictions(sb, parameters, "pmb");
            sb.Append(") AS PostMatchStats ");
            sb.Append("INNER JOIN (");
            sb.Append("SELECT ");
            sb.Append("pa.UserName AS GamerHandle, ");
            sb.Append("h.mid AS hmid, ");
            sb.Append("sme.mt, ");
            sb.Append("sme.mc, ");
            sb.Append("sme.mid ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5_SESSION_MATCH_ENDED sme ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=sme.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            AddRestrictions(sb, parameters, "sme", null);
            // Continues the WHERE written by AddRestrictions, which always emits one ending in a
            // space. No trailing space is needed because ")" follows.
            sb.Append("AND h.mid != 0");
            sb.Append(") AS MatchStats ");
            // The inner join keeps only post-match rows that have a matching match-end row, so
            // unmatched rows from either side are dropped.
            sb.Append("ON PostMatchStats.hmid = MatchStats.hmid AND PostMatchStats.GamerHandle=MatchStats.GamerHandle ");
            // LEFT JOIN, so matches with no UGC metadata still come through with NULL UGC columns.
            sb.Append("LEFT JOIN ( ");
            AddUGCInfoQuery(sb);
            sb.Append(") AS UGCInfo ON MatchStats.mid=UGCInfo.UGCIdentifier ");
            sb.Append("ORDER BY PostMatchStats.Timestamp;");

            return sb.ToString();
        }

        /// <summary>
        /// Selects this character's job rows with cash, result, wave and rank, plus a participant
        /// count per header value, then LEFT JOINs UGC metadata by PublicContentId.
        /// </summary>
        private String CreateJobQuery(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("JobStats.GamerHandle AS GamerHandle, ");
            sb.Append("JobStats.Hour AS Hour, ");
            sb.Append("JobStats.Experience AS xp, ");
            sb.Append("JobStats.Cash AS Cash, ");
            sb.Append("JobStats.Timestamp AS Timestamp, ");
            sb.Append("JobStats.Version AS Version, ");
            sb.Append("JobStats.MatchType AS MatchType, ");
            sb.Append("JobStats.MatchCreator AS MatchCreator, ");
            sb.Append("JobStats.PublicContentId AS PublicContentId, ");
            sb.Append("UGCInfo.UGCName AS UGCName, ");
            sb.Append("UGCInfo.CreatorName AS CreatorName, ");
            sb.Append("UGCInfo.CreatorPlatform AS CreatorPlatform, ");
            sb.Append("JobStats.Result AS Result, ");
            sb.Append("JobStats.MaxSurvivalWave AS MaxSurvivalWave, ");
            sb.Append("JobStats.Rank AS Rank, ");
            // The column order from 0 to 11 matches CreateMatchSqlQueryString so GetMatchStats can
            // read both, and 12 to 15 are the job-only fields.
            sb.Append("PlayersPerMatch.ParticipantCount AS Participants ");
            sb.Append("FROM (");
            sb.Append("SELECT ");
            sb.Append("pa.UserName AS GamerHandle, ");
            sb.Append("h.ver AS Version, ");
            sb.Append("job.DateTime AS Timestamp, ");
            sb.Append("FLOOR(job.PlayingTime / 3600000) AS Hour, ");
            sb.Append("job.XP AS Experience, ");
            // NULL cash becomes 0 so GetInt32 on column 3 does not meet a NULL.
            sb.Append("IFNULL(job.CashEarned, 0) AS Cash, ");
            sb.Append("job.MatchType, ");
            sb.Append("job.MatchCreator, ");
            sb.Append("job.PublicContentId, ");
            sb.Append("IFNULL(job.Result, 6) AS Result, ");
            sb.Append("job.MaxSurvivalWave, ");
            sb.Append("job.Rank, ");
            sb.Append("h.mid AS MatchId ");

            sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", schemaName);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schemaName);
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");

            // These clauses are merged into the shared restrictions through Union, so the build
            // test appears once.
            IList<string> additionalRestrictions = new List<string>();
            additionalRestrictions.Add("job.PlayingTime IS NOT NULL");
            additionalRestrictions.Add("h.mid != 0");
            if (parameters.BuildVersion != null)
            {
                additionalRestrictions.Add(String.Format("h.ver = {0}", parameters.BuildVersion));
            }

            // The job alias is passed but not used, since the restrictions refer to pa and h.
            AddRestrictions(sb, parameters, "job", additionalRestrictions);
            sb.Append(") AS JobStats ");
            // The participant subquery is not filtered by handle. It counts distinct accounts
            // across all job submissions with the same non-zero header value, optionally for one
            // build.
            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT ");
            sb.Append("h.mid AS MatchId, ");
            // Counting distinct AccountId means a player with several submissions for the same
            // value is counted once.
            sb.Append("COUNT(DISTINCT(h.AccountId)) AS ParticipantCount ");
            sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", schemaName);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schemaName);
            sb.Append("WHERE h.mid != 0 ");
            if (parameters.BuildVersion != null)
            {
                sb.AppendFormat("AND h.ver = {0} ", parameters.BuildVersion);
            }
            sb.Append("GROUP BY h.mid ");
            sb.Append(") AS PlayersPerMatch ON PlayersPerMatch.MatchId=JobStats.MatchId ");
            sb.Append("LEFT JOIN ( ");
            AddUGCInfoQuery(sb);
            sb.Append(") AS UGCInfo ON JobStats.PublicContentId=UGCInfo.UGCIdentifier ");
            sb.Append("ORDER BY JobStats.Timestamp;");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the post-match WHERE by hand: the shared restrictions plus not-NULL playing time
        /// and cash, a non-zero header value and, when given, the build. The clause has no trailing
        /// space.
        /// </summary>
        private void AddCustomMatchRestrictions(
            StringBuilder sb, MPUserHourlyParams parameters, string tableAlias)
        {
            IList<String> restrictions = new List<String>(GetRestrictions(parameters, tableAlias));
            // Rows without playing time or cash are excluded, so the hour and the GetInt32 cash
            // read always have values.
            restrictions.Add(tableAlias + ".playingTime IS NOT NULL");
            restrictions.Add(tableAlias + ".cash IS NOT NULL");
            restrictions.Add("h.mid != 0");
            if (parameters.BuildVersion != null)
            {
                restrictions.Add(String.Format("h.ver = {0}", parameters.BuildVersion));
            }

            // Unlike AddRestrictions, this always writes WHERE, relying on the shared restrictions
            // being non-empty.
            sb.Append(String.Format("WHERE "));
            sb.Append(String.Join(" AND ", restrictions));
        }

        /// <summary>
        /// Keeps the newest metadata row per PublicContentId and attaches the creator's user name
        /// by matching user and platform.
        /// </summary>
        private void AddUGCInfoQuery(StringBuilder sb)
        {
            sb.Append("SELECT ");
            sb.Append("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.Append("AllUGC.ContentName AS UGCName, ");
            sb.Append("AllPlayerAccounts.UserName AS CreatorName, ");
            sb.Append("AllUGC.PlatformId AS CreatorPlatform ");
            sb.Append("FROM ( ");
            // ROW_NUMBER ordered by UpdatedDate descending marks the latest metadata revision as
            // HistoryIndex 1.
            sb.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_metadata ");
            sb.Append(") AS AllUGC ");
            sb.Append("INNER JOIN (");
            // GROUP BY over all three columns returns the distinct user, name and platform
            // combinations.
            sb.Append("SELECT UserId, UserName, PlatformId FROM SocialClub.PlayerAccount GROUP BY UserId, UserName, PlatformId ");
            sb.Append(") AllPlayerAccounts ");
            // The HistoryIndex filter sits in the join condition, so only the latest metadata
            // revision joins to an account.
            sb.Append("ON AllUGC.UserId=AllPlayerAccounts.UserId AND AllUGC.PlatformId=AllPlayerAccounts.PlatformId AND AllUGC.HistoryIndex=1 ");
        }

        /// <summary>
        /// Hold-ups reuse the nested MatchStat row, filling only hour, time, cash, XP, build and a
        /// fixed name.
        /// </summary>
        private IEnumerable<MatchStat> GetHoldUpStats(VerticaConnection conn, MPUserHourlyParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateHoldUpQuery(parameters);

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                MatchStat stat = new MatchStat();
                // The raw milliseconds are divided here rather than in SQL, giving the same hour
                // as Generate's divisor.
                stat.Hour = dr.GetUInt32(0) / 3600000;
                stat.Timestamp = dr.GetDateTime(1);
                stat.CashEarned = dr.GetInt32(2);
                stat.Experience = dr.GetUInt32(3);
                stat.Version = dr.GetUInt32(4);
                // Every hold-up entry gets the same fixed name.
                stat.MatchName = "HOLD UP";

                yield return stat;
            }
        }

        /// <summary>
        /// Orders by DateTime rather than PlayingTime. Rows with NULL PlayingTime are filtered out
        /// so the hour division always has a value.
        /// </summary>
        private String CreateHoldUpQuery(MPUserHourlyParams parameters)
        {
            String schemaName = Util.Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append(
                "SELECT hu.PlayingTime, hu.DateTime, hu.ce - hu.cs AS CashEarned, hu.xp, h.ver ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5_HOLD_UP hu ", schemaName));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=hu.SubmissionId ", schemaName));
            AddPlayerAccountJoin(sb, parameters.Platform, "h.AccountId");
            // The not-NULL clause is merged into the shared restrictions through Union.
            AddRestrictions(sb, parameters, "hu", new String[] { "hu.PlayingTime IS NOT NULL" });
            sb.Append("ORDER BY hu.DateTime ASC;");

            return sb.ToString();
        }

        #region Classes
        /// <summary>
        /// A private row holder filled by GetMatchStats and GetHoldUpStats, then copied into the
        /// model's MatchStat in Generate.
        /// </summary>
        private class MatchStat
        {
            public uint Hour
            {
                get;
                set;
            }

            public uint Experience
            {
                get;
                set;
            }

            /// <summary>
            /// Signed, because hold-up cash is a difference that may fall below zero.
            /// </summary>
            public int CashEarned
            {
                get;
                set;
            }

            public String UGCIdentifier
            {
                get;
                set;
            }

            public String MatchName
            {
                get;
                set;
            }

            public String MatchCreator
            {
                get;
                set;
            }

            /// <summary>
            /// Null when no UGC metadata matched or the platform column was NULL.
            /// </summary>
            public TELLAVOPlatform? MatchCreatorPlatform
            {
                get;
                set;
            }

            public int? MatchType
            {
                get;
                set;
            }

            public DateTime Timestamp
            {
                get;
                set;
            }

            public uint Version
            {
                get;
                set;
            }

            public JobResult Result
            {
                get;
                set;
            }

            public uint MaxSurvivalWave
            {
                get;
                set;
            }

            public uint Rank
            {
                get;
                set;
            }

            public uint Players
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One row from CreateRankQuery: an hour number and the highest rank reached in it.
        /// </summary>
        private class RankStat
        {
            public uint Hour
            {
                get;
                set;
            }

            public uint Rank
            {
                get;
                set;
            }
        }
        #endregion // Classes
    } // PerUserCashReport
}
