/*
 * Produces per-user telemetry reports from Vertica, with one exported report class per telemetry
 * event table. Each report's Generate takes the distinct platforms from the requested
 * gamer-handle/platform pairs, builds one SQL query per platform against that platform's schema,
 * runs it, and folds the rows into per-user stat objects keyed by username. The per-platform lists
 * are then concatenated. Every query joins its event table to the header table as h and to player
 * accounts as pa, and applies restriction clauses before grouping. The shared base adds a build
 * filter to those restrictions, and the mission cash report adds a mission-name filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;


namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    #region Base Class
    /// <summary>
    /// Shared base for the telemetry per-user reports. It narrows TParams to PerUserTelemetryParams
    /// so that Builds can be turned into a restriction ahead of the inherited ones.
    /// </summary>
    internal abstract class PerUserTelemetryReportBase<TResult, TParams> : PerUserReportBase<TResult, TParams> 
        where TResult : class
        where TParams : PerUserTelemetryParams
    {
        #region Constructor(s)
        protected PerUserTelemetryReportBase(string name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region Protected Overridden Methods
        /// <summary>
        /// Iterator method, so nothing is evaluated until the caller enumerates it. The build
        /// clause comes first, followed by every restriction from the base class in its original
        /// order.
        /// </summary>
        protected override IEnumerable<String> GetRestrictions(TParams parameters, string tableAlias, TELLAVOPlatform platform)
        {
            // With no builds, no clause is emitted at all, because an empty IN () list would not
            // be valid SQL. Builds must not be null, because Any() throws on a null source.
            if (parameters.Builds.Any())
            {
                // The alias h is fixed here and does not use tableAlias, so every query built on
                // this base must join its header table as h. For example, Builds {101, 102} gives
                // "h.ver IN (101, 102)".
                yield return String.Format("h.ver IN ({0})", String.Join(", ", parameters.Builds));
            }

            foreach (String restriction in base.GetRestrictions(parameters, tableAlias, platform))
            {
                yield return restriction;
            }
        }
        #endregion // Protected Overridden Methods
    } // PerUserTelemetryReportBase<TResult, TParams>
    #endregion // Base Class

    #region Per User Achievement Report

    /// <summary>
    /// The MEF Export attribute registers this class as an IVerticaReport, so it is found through
    /// composition rather than constructed directly.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class PerUserClothChangesReport :
        PerUserTelemetryReportBase<List<PerUserClothesChangeStat>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        public PerUserClothChangesReport()
            : base(ReportNames.PerUserClothChangesReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Each platform is queried once, even when several gamer handles share it. With no pairs,
        /// the loop never runs and an empty list is returned without touching the connection.
        /// </summary>
        protected override List<PerUserClothesChangeStat> Generate(VerticaConnection conn, 
            PerUserTelemetryParams parameters)
        {
            List<PerUserClothesChangeStat> results = new List<PerUserClothesChangeStat>();
            string sql;

            // Item2 of each pair is the platform. Distinct keeps the platforms in the order they
            // first appear, which sets the order of the per-platform blocks in the result.
            foreach (TELLAVOPlatform p in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                sql = CreateSqlQueryString(p, parameters);
                results.AddRange(RetrievePerUserData(conn, sql, p));
            }
            return results;
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserTelemetryParams parameters)
        {
            // Each platform has its own schema, so the table names are qualified with this prefix
            // and one query cannot span platforms.
            String prefix = Conversion.PlatformToSchema(platform);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append("pa.UserName AS GamerHandle, ");
            // One row is counted per clothes-change event, so TimesAchieved is the number of
            // changes per user within the restrictions.
            sbSql.Append("COUNT(cc.SubmissionId) AS TimesAchieved ");
            sbSql.Append(String.Format("FROM {0}.Telemetry_Gta5_CLOTHES_CHANGE cc ", prefix));
            sbSql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=cc.SubmissionId ", prefix));
            // This join introduces the pa alias, which the SELECT and GROUP BY both depend on. It
            // links accounts through the header's AccountId.
            AddPlayerAccountJoin(sbSql, platform, "h.AccountId");
            // Restrictions are appended after the joins and before GROUP BY, so that any filter
            // text lands ahead of the grouping clause.
            AddRestrictions(sbSql, parameters, "cc", platform);
            sbSql.Append("GROUP BY pa.UserName;");
            return sbSql.ToString();
        }

        /// <summary>
        /// Column ordinals follow the SELECT order: 0 is the username and 1 is the count. The
        /// dictionary merges rows per username for this one platform only.
        /// </summary>
        private IList<PerUserClothesChangeStat> RetrievePerUserData(VerticaConnection conn, String sql,
            TELLAVOPlatform platform)
        {
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Connection = conn;
            // The command and reader are both disposed when the block exits, including when
            // ExecuteReader or a read throws.
            using (cmd)
            using (VerticaDataReader reader = (VerticaDataReader)cmd.ExecuteReader())
            {
            IDictionary<String, PerUserClothesChangeStat> perUserStats = new Dictionary<String, PerUserClothesChangeStat>();
            while (reader.Read())
            {
                Int32 ordinal = 0;
                String username = reader.GetString(ordinal++);
                if (!perUserStats.ContainsKey(username))
                {
                    perUserStats.Add(username, new PerUserClothesChangeStat(username, platform));
                }
                // The count is assigned rather than added, which is correct because the query
                // groups by UserName alone and so yields one row per user.
                perUserStats[username].Data = reader.GetUInt64(ordinal++);
        }
            // Dictionary enumeration order is unspecified, so callers should not rely on the order
            // of users within a platform.
            return perUserStats.Values.ToList<PerUserClothesChangeStat>();
            }
        }
        #endregion // Private Methods
    } // PerUserClothChangesReport

    [Export(typeof(IVerticaReport))]
    internal class PerUserFriendActivitiesReport :
        PerUserTelemetryReportBase<List<PerUserFriendActivityStats>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        public PerUserFriendActivitiesReport()
            : base(ReportNames.PerUserFriendActivitiesReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Follows the same per-platform loop as the other reports. Users who appear on two
        /// platforms produce two separate entries.
        /// </summary>
        protected override List<PerUserFriendActivityStats> Generate(VerticaConnection conn,
            PerUserTelemetryParams parameters)
        {
            List<PerUserFriendActivityStats> results = new List<PerUserFriendActivityStats>();
            string sql;

            foreach (TELLAVOPlatform p in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                sql = CreateSqlQueryString(p, parameters);
                results.AddRange(RetrievePerUserData(conn, sql, p));
            }
            return results;
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserTelemetryParams parameters)
        {
            String prefix = Conversion.PlatformToSchema(platform);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append("pa.UserName AS GamerHandle, ");
            sbSql.Append("fa.character AS Character, ");
            sbSql.Append("fa.result AS Result, ");
            // Grouping by user, character and result gives one count per outcome. The reader then
            // folds those counts back into a single record per character.
            sbSql.Append("COUNT(fa.SubmissionId) AS Count ");
            sbSql.Append(String.Format("FROM {0}.Telemetry_Gta5_FRIEND_ACT fa ", prefix));
            sbSql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=fa.SubmissionId ", prefix));
            AddPlayerAccountJoin(sbSql, platform, "h.AccountId");
            AddRestrictions(sbSql, parameters, "fa", platform);
            sbSql.Append("GROUP BY pa.UserName, fa.character, fa.result;");
            return sbSql.ToString();
        }

        /// <summary>
        /// Each row is (username, character, result, count). Rows for the same user and character
        /// merge into one FriendActivityStat, whatever their result.
        /// </summary>
        private IList<PerUserFriendActivityStats> RetrievePerUserData(VerticaConnection conn, String sql,
            TELLAVOPlatform platform)
        {
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Connection = conn;
            using (cmd)
            using (VerticaDataReader reader = (VerticaDataReader)cmd.ExecuteReader())
            {
            IDictionary<String, PerUserFriendActivityStats> perUserStats = new Dictionary<String, PerUserFriendActivityStats>();
            while (reader.Read())
            {
                Int32 ordinal = 0;
                String username = reader.GetString(ordinal++);
                if (!perUserStats.ContainsKey(username))
                {
                    perUserStats.Add(username, new PerUserFriendActivityStats(username, platform));
                }
                Int32 character = reader.GetInt32(ordinal++);
                Int32 result = reader.GetInt32(ordinal++);
                UInt32 count = reader.GetUInt32(ordinal++);
                // This is a linear search of the user's activity list for the character, creating
                // an entry on first sight. For example, rows (alice, 3, Success, 5) and (alice, 3,
                // Failed, 2) yield one stat with Character 3, SuccessCount 5 and FailedCount 2.
                FriendActivityStat activity = perUserStats[username].Data.FirstOrDefault(item => item.Character == character);
                if (activity == null)
                {
                    activity = new FriendActivityStat();
                    activity.Character = character;
                    perUserStats[username].Data.Add(activity);
                }
                // Only the Failed, Success and Aborted result codes are tallied. A row with any
                // other code still creates the character entry, but its count is added nowhere.
                if (result == (int)FriendActivityResult.Failed)
                {
                    activity.FailedCount += count;
                }
                else if (result == (int)FriendActivityResult.Success)
                {
                    activity.SuccessCount += count;
                }
                else if (result == (int)FriendActivityResult.Aborted)
                {
                    activity.AbortedCount += count;
                }
            }
            return perUserStats.Values.ToList<PerUserFriendActivityStats>();
            }
        }
        #endregion // Private Methods
    } // PerUserFriendActivitiesReport

    [Export(typeof(IVerticaReport))]
    internal class PerUserMissionAttemptReport :
        PerUserTelemetryReportBase<List<PerUserMissionAttemptStats>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        public PerUserMissionAttemptReport()
            : base(ReportNames.PerUserMissionAttemptReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Follows the same per-platform loop as the other reports, with one result object per user
        /// per platform.
        /// </summary>
        protected override List<PerUserMissionAttemptStats> Generate(VerticaConnection conn, PerUserTelemetryParams parameters)
        {
            List<PerUserMissionAttemptStats> results = new List<PerUserMissionAttemptStats>();
            string sql;

            foreach (TELLAVOPlatform p in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                sql = CreateSqlQueryString(p, parameters);
                results.AddRange(RetrievePerUserData(conn, sql, p));
            }
            return results;
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserTelemetryParams parameters)
        {
            String prefix = Conversion.PlatformToSchema(platform);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append("pa.UserName AS Username, ");
            sbSql.Append("mo.name AS MissionName, ");
            sbSql.Append("mo.r AS Result, ");
            sbSql.Append("COUNT(mo.SubmissionId) AS Attempts, ");
            // SUM(mo.ts) adds up the ts values of every grouped event. The reader accumulates this
            // into TotalTime across all results for a mission.
            sbSql.Append("SUM(mo.ts) AS TotalTime ");
            sbSql.Append(String.Format("FROM {0}.Telemetry_Gta5_MISSION_OVER mo ", prefix));
            sbSql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=mo.SubmissionId ", prefix));
            AddPlayerAccountJoin(sbSql, platform, "h.AccountId");
            AddRestrictions(sbSql, parameters, "mo", platform);
            // Grouping includes the result column mo.r, so one mission can produce several rows
            // per user that the reader must merge.
            sbSql.Append("GROUP BY pa.UserName, mo.name, mo.r;");
            return sbSql.ToString();
        }

        /// <summary>
        /// Each row is (username, missionName, result, attempts, totalTime). The reads must stay in
        /// that order because ordinal advances after each one.
        /// </summary>
        private IList<PerUserMissionAttemptStats> RetrievePerUserData(VerticaConnection conn, String sql,
            TELLAVOPlatform platform)
        {
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Connection = conn;
            using (cmd)
            using (VerticaDataReader reader = (VerticaDataReader)cmd.ExecuteReader())
            {
            IDictionary<String, PerUserMissionAttemptStats> perUserStats = new Dictionary<String, PerUserMissionAttemptStats>();
            while (reader.Read())
            {
                Int32 ordinal = 0;
                String username = reader.GetString(ordinal++);
                if (!perUserStats.ContainsKey(username))
                {
                    perUserStats.Add(username, new PerUserMissionAttemptStats(username, platform));
                }

                String missionName = reader.GetString(ordinal++);
                // Missions are matched by exact name within one user's list. The first row for a
                // name creates the entry, and later rows for other results add to it.
                MissionAttemptStat missionStats = perUserStats[username].Data.FirstOrDefault(item => item.MissionName == missionName);
                if (missionStats == null)
                {
                    missionStats = new MissionAttemptStat();
                    missionStats.MissionName = missionName;
                    perUserStats[username].Data.Add(missionStats);
                }

                UInt32 r = reader.GetUInt32(ordinal++);
                UInt64 attempts = reader.GetUInt64(ordinal++);
                // Attempts and time accumulate for every result. For example, (bob, M1, pass, 3,
                // 120) plus (bob, M1, fail, 2, 60) gives TotalAttempts 5, TotalTime 180,
                // TotalPassed 3 and TotalFailed 2.
                missionStats.TotalAttempts += attempts;
                missionStats.TotalTime += reader.GetUInt64(ordinal++);

                if (r == (UInt32)MissionOverResult.MisPass)
                {
                    missionStats.TotalPassed += attempts;
                }
                else if (r == (UInt32)MissionOverResult.MisCancel)
                {
                    missionStats.TotalCancelled += attempts;
                }
                else if (r == (UInt32)MissionOverResult.MisFail)
                {
                    missionStats.TotalFailed += attempts;
                }
                else
                {
                    // Any result code outside pass, cancel and fail is counted here. This keeps
                    // TotalPassed + TotalCancelled + TotalFailed + TotalUnknown equal to
                    // TotalAttempts.
                    missionStats.TotalUnknown += attempts;
                }

            }
            return perUserStats.Values.ToList<PerUserMissionAttemptStats>();
            }
        }
        #endregion // Private Methods
    } // PerUserMissionAttemptReport

    [Export(typeof(IVerticaReport))]
    internal class PerUserMissionCashReport :
        PerUserTelemetryReportBase<List<PerUserMissionCashStats>, PerUserMissionCashParams>
    {
        #region Constructor(s)
        public PerUserMissionCashReport()
            : base(ReportNames.PerUserMissionCashReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Takes PerUserMissionCashParams, so its restrictions can also see the requested mission
        /// names.
        /// </summary>
        protected override List<PerUserMissionCashStats> Generate(VerticaConnection conn, PerUserMissionCashParams parameters)
        {
            List<PerUserMissionCashStats> results = new List<PerUserMissionCashStats>();
            string sql;

            foreach (TELLAVOPlatform p in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                sql = CreateSqlQueryString(p, parameters);
                results.AddRange(RetrievePerUserData(conn, sql, p));
            }
            return results;
        }

        /// <summary>
        /// The mission-name clause is yielded first, then everything from the telemetry base, which
        /// means the build filter and then the inherited restrictions.
        /// </summary>
        protected override IEnumerable<String> GetRestrictions(PerUserMissionCashParams parameters, string tableAlias, TELLAVOPlatform platform)
        {
            if (parameters.MissionNames.Any())
            {
                // Doubling single quotes follows SQL string-literal quoting. For example, O'Neil
                // becomes 'O''Neil' inside the list.
                IEnumerable<String> escapedNames = parameters.MissionNames.Select(name => name == null ? null : name.Replace("'", "''"));
                // Unlike the build filter, this clause uses tableAlias. For example, names {"A",
                // "B"} with alias mo give "mo.name IN ('A', 'B')".
                yield return String.Format("{0}.name IN ('{1}')", tableAlias, String.Join("', '", escapedNames));
            }

            foreach (String restriction in base.GetRestrictions(parameters, tableAlias, platform))
            {
                yield return restriction;
            }
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserMissionCashParams parameters)
        {
            String prefix = Conversion.PlatformToSchema(platform);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append("pa.UserName AS Username, ");
            sbSql.Append("mo.name AS MissionName, ");
            // MIN picks the lowest cash value per user and mission. It is NULL when every grouped
            // cash value is NULL, which the reader checks for.
            sbSql.Append("MIN(mo.cash) AS Cash ");
            sbSql.Append(String.Format("FROM {0}.Telemetry_Gta5_MISSION_OVER mo ", prefix));
            sbSql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=mo.SubmissionId ", prefix));
            AddPlayerAccountJoin(sbSql, platform, "h.AccountId");
            AddRestrictions(sbSql, parameters, "mo", platform);
            // Grouping by user and mission yields at most one row per pair, so the reader appends
            // each row without merging.
            sbSql.Append("GROUP BY pa.UserName, mo.name;");
            return sbSql.ToString();
        }

        private IList<PerUserMissionCashStats> RetrievePerUserData(VerticaConnection conn, String sql,
            TELLAVOPlatform platform)
        {
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Connection = conn;
            using (cmd)
            using (VerticaDataReader reader = (VerticaDataReader)cmd.ExecuteReader())
            {
            IDictionary<String, PerUserMissionCashStats> perUserStats = new Dictionary<String, PerUserMissionCashStats>();
            while (reader.Read())
            {
                Int32 ordinal = 0;
                String username = reader.GetString(ordinal++);
                if (!perUserStats.ContainsKey(username))
                {
                    perUserStats.Add(username, new PerUserMissionCashStats(username, platform));
                }

                MissionCashStat missionStats = new MissionCashStat();
                missionStats.MissionName = reader.GetString(ordinal++);
                // A NULL cash value leaves Cash at the default set by MissionCashStat's
                // constructor, so the stat is still added with its mission name.
                if (reader[ordinal] != DBNull.Value)
                {
                    missionStats.Cash = reader.GetUInt32(ordinal++);
                }

                perUserStats[username].Data.Add(missionStats);
            }
            return perUserStats.Values.ToList<PerUserMissionCashStats>();
            }
        }
        #endregion // Private Methods
    } // PerUserMissionCashReport

    [Export(typeof(IVerticaReport))]
    internal class PerUserPropChangesReport :
        PerUserTelemetryReportBase<List<PerUserPropChangeStat>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        public PerUserPropChangesReport()
            : base(ReportNames.PerUserPropChangesReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Follows the same per-platform loop as the other reports.
        /// </summary>
        protected override List<PerUserPropChangeStat> Generate(VerticaConnection conn,
            PerUserTelemetryParams parameters)
        {
            List<PerUserPropChangeStat> results = new List<PerUserPropChangeStat>();
            string sql;

            foreach (TELLAVOPlatform p in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                sql = CreateSqlQueryString(p, parameters);
                results.AddRange(RetrievePerUserData(conn, sql, p));
            }
            return results;
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserTelemetryParams parameters)
        {
            String prefix = Conversion.PlatformToSchema(platform);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append("pa.UserName AS GamerHandle, ");
            // One row is counted per prop-change event, grouped per user, in the same shape as the
            // clothes-change query but against the prop-change table.
            sbSql.Append("COUNT(pc.SubmissionId) AS TimesAchieved ");
            sbSql.Append(String.Format("FROM {0}.Telemetry_Gta5_PROP_CHANGE pc ", prefix));
            sbSql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=pc.SubmissionId ", prefix));
            AddPlayerAccountJoin(sbSql, platform, "h.AccountId");
            AddRestrictions(sbSql, parameters, "pc", platform);
            sbSql.Append("GROUP BY pa.UserName;");
            return sbSql.ToString();
        }

        /// <summary>
        /// Column 0 is the username and column 1 is the count. With one row per user, Data is
        /// assigned once per entry.
        /// </summary>
        private IList<PerUserPropChangeStat> RetrievePerUserData(VerticaConnection conn, String sql,
            TELLAVOPlatform platform)
        {
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Connection = conn;
            using (cmd)
            using (VerticaDataReader reader = (VerticaDataReader)cmd.ExecuteReader())
            {
            IDictionary<String, PerUserPropChangeStat> perUserStats = new Dictionary<String, PerUserPropChangeStat>();
            while (reader.Read())
            {
                Int32 ordinal = 0;
                String username = reader.GetString(ordinal++);
                if (!perUserStats.ContainsKey(username))
                {
                    perUserStats.Add(username, new PerUserPropChangeStat(username, platform));
                }
                perUserStats[username].Data = reader.GetUInt64(ordinal++);
        }
            return perUserStats.Values.ToList<PerUserPropChangeStat>();
            }
        }
        #endregion // Private Methods
    } // PerUserPropChangesReport
    #endregion // Per User Achievement Report
}
