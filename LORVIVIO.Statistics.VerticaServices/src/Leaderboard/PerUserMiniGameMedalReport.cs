/*
 * Builds each player's latest mini game medal record from six leaderboard tables in Vertica, for a
 * given set of gamer handle and platform pairs. Generate splits the pairs by platform, then by
 * leaderboard version, taking a per-player version from the parameters or else the platform's
 * configured one. It runs one query per mini game table for each version group. Each query keeps
 * only the newest row per player inside the optional date window. The per-table results are merged
 * by gamer handle into one stats object per player and platform, and a failing table query is
 * logged and treated as having no rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Leaderboard;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.Internal.ADO.Net;
using Vertica.Data.VerticaClient;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Statistics.VerticaServices.Report.Leaderboard
{
    /// <summary>
    /// Report that retrieves the most recent medals for each player.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    class PerUserMiniGameMedalReport :
        PerUserReportBase<List<PerUserMiniGameMedalStats>, PerUserLeaderboardParams>
    {
        #region Constructor

        /// <summary>
        /// Passes the per-user mini game medals report name to the base; the Export attribute lets
        /// MEF discover this class as an IVerticaReport.
        /// </summary>
        public PerUserMiniGameMedalReport()
            : base(ReportNames.PerUserMiniGameMedalsReport)
        {
        }

        #endregion // Constructor

        #region PerUserReportBase Abstract Method Implementations

        /// <summary>
        /// The result holds one PerUserMiniGameMedalStats per gamer handle for each platform and
        /// version group where at least one mini game table returned a row; handles with no rows in
        /// any table do not appear.
        /// </summary>
        protected override List<PerUserMiniGameMedalStats> Generate(
            VerticaConnection conn, PerUserLeaderboardParams parameters)
        {
            // Collects results from every platform and version group in the order the groups are
            // processed.
            List<PerUserMiniGameMedalStats> statsList = new List<PerUserMiniGameMedalStats>();

            // Get per user mini game medal stats for each tellavo platform individually.
            foreach (IGrouping<TELLAVOPlatform, string> group in
                parameters.GamerHandlePlatformPairs.GroupBy(item => item.Item2, item => item.Item1))
            {
                TELLAVOPlatform platform = group.Key;
                // Read once per platform even when every handle in the group has its own stored
                // version, so a platform without a configured version throws here regardless.
                uint platformTableVersion = GetLeaderboardVersion(platform);

                // Handles sharing a version go into one query batch, because the version is part
                // of the table name. Example: handles A and B on PS3, A stored with version 2, B
                // not stored, PS3 setting 3: one batch runs for version 2 with [A] and one for
                // version 3 with [B].
                IDictionary<uint, IList<string>> gamerHandlesByVersion =
                    new Dictionary<uint, IList<string>>();

                foreach (string gamerHandle in group)
                {
                    uint leaderboardVersion;
                    // The lookup key is the (handle, platform) pair, so the same handle can carry
                    // different versions on different platforms.
                    if (!parameters.GamerHandleLeaderboardVersions.TryGetValue(
                        new Tuple<string, TELLAVOPlatform>(gamerHandle, platform), out leaderboardVersion))
                    {
                        leaderboardVersion = platformTableVersion;
                    }

                    // Every list created here receives at least one handle, so the SQL IN clause
                    // built later never has an empty list.
                    if (!gamerHandlesByVersion.ContainsKey(leaderboardVersion))
                    {
                        gamerHandlesByVersion[leaderboardVersion] = new List<string>();
                    }

                    gamerHandlesByVersion[leaderboardVersion].Add(gamerHandle);
                }

                // Each version group issues six table queries on the same connection.
                foreach (KeyValuePair<uint, IList<string>> versionGamerHandlePair in gamerHandlesByVersion)
                {
                    statsList.AddRange(
                        RetrievePerUserData(
                            conn, platform, versionGamerHandlePair.Key, versionGamerHandlePair.Value, parameters));
                }
            }

            return statsList;
        }

        /// <summary>
        /// Gets the leaderboard version number for the provided platform from the apps config.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        private uint GetLeaderboardVersion(TELLAVOPlatform platform)
        {
            // UInt32.Parse throws if the setting is missing or is not a valid unsigned integer;
            // Generate does not catch that, so the report stops.
            if (platform == TELLAVOPlatform.PS3)
            {
                return UInt32.Parse(ConfigurationManager.AppSettings["ps3LeaderboardVersion"]);
            }
            else if (platform == TELLAVOPlatform.Xbox360)
            {
                return UInt32.Parse(ConfigurationManager.AppSettings["xboxLeaderboardVersion"]);
            }
            else if (platform == TELLAVOPlatform.Win)
            {
                return UInt32.Parse(ConfigurationManager.AppSettings["winLeaderboardVersion"]);
            }

            // Only PS3, Xbox360 and Win have a configured version. Any other platform in the
            // parameters stops the report.
            throw new ArgumentException(String.Format("Unknown TELLAVO platform '{0}' encountered.", platform));
        }

        #endregion // PerUserReportBase Abstract Method Implementations

        #region Private Methods

        /// <summary>
        /// Merges the six mini game query results for one platform and version batch into one
        /// object per handle. The order of the AddStats calls sets the order of entries in each
        /// player's Data list, and a mini game with no row for that player is simply absent from
        /// the list.
        /// </summary>
        private ICollection<PerUserMiniGameMedalStats> RetrievePerUserData(
            VerticaConnection conn, TELLAVOPlatform platform, uint leaderboardVersion, 
            IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            IDictionary<string, PerUserMiniGameMedalStats> allStats = new Dictionary<string, PerUserMiniGameMedalStats>();

            AddStats(
                allStats, GetTriathlonMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            AddStats(
                allStats, GetShootingRangeMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            AddStats(
                allStats, GetRacesMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            AddStats(
                allStats, GetHuntingMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            AddStats(
                allStats, GetFlightSchoolTimeMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            AddStats(
                allStats, GetFlightSchoolDistMedals(conn, platform, leaderboardVersion, gamerHandles, parameters), platform);

            return allStats.Values;
        }

        /// <summary>
        /// Creates the per-player container the first time a handle is seen, then appends the stat.
        /// Each table result is keyed by handle, so a player gains at most one entry per mini game.
        /// </summary>
        private void AddStats(IDictionary<string, PerUserMiniGameMedalStats> allStats,
            IDictionary<string, MiniGameMedalStat> newStats, TELLAVOPlatform platform)
        {
            foreach (KeyValuePair<string, MiniGameMedalStat> statPair in newStats)
            {
                if (!allStats.ContainsKey(statPair.Key))
                {
                    allStats[statPair.Key] = new PerUserMiniGameMedalStats(statPair.Key, platform);
                }

                allStats[statPair.Key].Data.Add(statPair.Value);
            }
        }

        /// <summary>
        /// Triathlon rows store only a medal value, so the highest-medal reader derives the counts.
        /// Any exception is caught so that one failing table yields an empty result and the other
        /// mini games still report.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetTriathlonMedals(VerticaConnection conn, 
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            try
            {
                return GetHighestMedalDataFromTable(
                    conn,
                    "TRIATHLON", "MEDAL", platform, leaderboardVersion,
                    gamerHandles, parameters, "Triathlon");
            }
            catch (Exception ex)
            {
                // The empty dictionary makes the matching AddStats call add nothing for this mini
                // game.
                Log.Log__Exception(ex, "Error while querying triathlon medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        /// <summary>
        /// Same pattern as triathlon, using the SRANGE table and its MEDAL column.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetShootingRangeMedals(VerticaConnection conn,
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            try
            {
                return GetHighestMedalDataFromTable(
                    conn,
                    "SRANGE", "MEDAL", platform, leaderboardVersion,
                    gamerHandles, parameters, "Shooting Range");
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error while querying shooting range medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        /// <summary>
        /// Race rows carry per-colour medal totals, so the detailed reader is used.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetRacesMedals(VerticaConnection conn,
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            try
            {
                return GetDetailedMedalDataFromTable(
                    conn, "RACES", platform, leaderboardVersion, gamerHandles, parameters, "Races");
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error while querying races medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        private IDictionary<string, MiniGameMedalStat> GetHuntingMedals(VerticaConnection conn,
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            try
            {   // HUNTING table deviates from the pattern, and it seems intentional.
                // The column name is passed through to the query and read back by index, so only
                // the column argument differs from the other highest-medal tables.
                return GetHighestMedalDataFromTable(
                    conn, "HUNTING", "MEDAL_COLUMN", platform, leaderboardVersion, gamerHandles, parameters, "Hunting");
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error while querying hunting medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        /// <summary>
        /// Uses the detailed reader on the by-time flight school table; errors are logged and give
        /// an empty result.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetFlightSchoolTimeMedals(VerticaConnection conn,
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {
            try
            {
                return GetDetailedMedalDataFromTable(
                    conn, "FLIGHT_SCHOOL_BY_TIME", platform, leaderboardVersion, gamerHandles, parameters, "Flight School (By Time)");
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error while querying flight school by time medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        /// <summary>
        /// Same as the by-time variant, against the by-distance flight school table.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetFlightSchoolDistMedals(VerticaConnection conn,
            TELLAVOPlatform platform, uint leaderboardVersion, IList<string> gamerHandles, PerUserLeaderboardParams parameters)
        {   
            try
            {
                return GetDetailedMedalDataFromTable(
                    conn, "FLIGHT_SCHOOL_BY_DIST", platform, leaderboardVersion, gamerHandles, parameters, "Flight School (By Distance)");
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error while querying flight school by dist medals table.");
                return new Dictionary<string, MiniGameMedalStat>();
            }
        }

        /// <summary>
        /// Builds the list of parameter placeholders used for the gamer handles in the query.
        /// </summary>
        private static String GetGamerHandlePlaceholders(int count)
        {
            // Names are matched by index to AddGamerHandleParameters. For a count of 3 this gives
            // "@handle0, @handle1, @handle2".
            IList<string> placeholders = new List<string>();
            for (int index = 0; index < count; ++index)
            {
                placeholders.Add("@handle" + index);
            }
            return String.Join(", ", placeholders);
        }

        /// <summary>
        /// Adds one command parameter per gamer handle, matching the placeholders.
        /// </summary>
        private static void AddGamerHandleParameters(VerticaCommand command, IList<string> gamerHandles)
        {
            // Names handleN, without the @, line up with the placeholders by index, so the same
            // list in the same order must be passed to both methods.
            for (int index = 0; index < gamerHandles.Count; ++index)
            {
                VerticaParameter parameter = command.CreateParameter();
                parameter.ParameterName = "handle" + index;
                parameter.Value = gamerHandles[index];
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Reads the single medal column from each player's latest record and turns it into a stat
        /// with at most one medal count set.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetHighestMedalDataFromTable(VerticaConnection conn,
            String tableSuffix, String column, TELLAVOPlatform platform, uint leaderboardVersion, 
            IList<string> gamerHandles, PerUserLeaderboardParams parameters, string miniGameName)
        {
            // Determine schema to query data from.
            String schema = Conversion.PlatformToSchema(platform);

            // Build the query to get all the medals data.
            StringBuilder sb = new StringBuilder();
            // The outer select fixes the reader positions: index 0 is the handle and index 1 is
            // the medal column.
            sb.Append(String.Format("SELECT PlayerName, {0} ", column));
            sb.Append(String.Format("FROM (SELECT PlayerName, {0}, ", column));
            // ROW_NUMBER over each player's rows, newest first, gives the latest row HistoryIndex
            // 1. Rows with equal timestamps still get distinct numbers, so exactly one row per
            // player survives.
            sb.Append("ROW_NUMBER() OVER(PARTITION BY PlayerName ORDER BY Timestamp DESC) AS HistoryIndex ");
            // Example: version 3 with suffix TRIATHLON reads
            // schema.Leaderboard_Player_Stats_v3_MINI_GAMES_TRIATHLON, with the schema taken from
            // the platform.
            sb.Append(String.Format("FROM {0}.Leaderboard_Player_Stats_v{1}_MINI_GAMES_{2} lb ", schema, leaderboardVersion, tableSuffix));
            sb.Append(String.Format("WHERE lb.PlayerName IN ({0}) ",
                GetGamerHandlePlaceholders(gamerHandles.Count)));

            // The date filter applies before numbering, so "latest" means latest within the
            // window. With both dates, BETWEEN keeps both ends. With only a start, rows must be
            // strictly after it. With only an end, rows must be strictly before it. With neither,
            // all history is considered.
            if (parameters.StartDate != null && parameters.EndDate != null)
            {
                // Format "u" is the universal sortable date and time pattern ending in Z.
                sb.Append("AND lb.Timestamp BETWEEN '" + parameters.StartDate.Value.ToString("u") +
                    "' AND '" + parameters.EndDate.Value.ToString("u") + "' ");
            }
            else if (parameters.StartDate != null)
            {
                sb.Append("AND lb.Timestamp > '" + parameters.StartDate.Value.ToString("u") + "' ");
            }
            else if (parameters.EndDate != null)
            {
                sb.Append("AND lb.Timestamp < '" + parameters.EndDate.Value.ToString("u") + "' ");
            }

            // The outer filter keeps only each player's newest row.
            sb.Append(") AS AllStats WHERE HistoryIndex = 1; ");

            // The command and reader are disposed when the method leaves, even on an exception;
            // the connection itself is not disposed, so it stays usable for the next table query.
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;
                AddGamerHandleParameters(command, gamerHandles);
                using (VerticaDataReader reader = command.ExecuteReader())
                {
            IDictionary<string, MiniGameMedalStat> perUserHighestMedals =
                new Dictionary<string, MiniGameMedalStat>();

            #region Read the medals data and store the stats per player

            while (reader.Read())
            {
                string gamerHandle = reader.GetString(0);

                // HUNTING table is deviant (MEDAL_COLUMN instead of MEDAL) so retrieve the column by index.
                uint highestMedal = 0;

                // A NULL medal leaves highestMedal at 0.
                if (reader[1] != DBNull.Value)
                {
                    highestMedal = reader.GetUInt32(1);
                }

                MiniGameMedalStat perUserMedalStat = new MiniGameMedalStat()
                {
                    MiniGameName = miniGameName,
                    HighestMedal = highestMedal
                };

                // Only the count matching the latest medal is set to 1. A value that is not
                // Bronze, Silver or Gold, including the 0 from NULL, sets no count.
                if (highestMedal == (uint)MiniGameMedalRewardType.Bronze)
                {
                    perUserMedalStat.BronzeMedals = 1;
                }
                else if (highestMedal == (uint)MiniGameMedalRewardType.Silver)
                {
                    perUserMedalStat.SilverMedals = 1;
                }
                else if (highestMedal == (uint)MiniGameMedalRewardType.Gold)
                {
                    perUserMedalStat.GoldMedals = 1;
                }

                // Add would throw on a repeated handle, but the HistoryIndex filter returns one
                // row per player.
                perUserHighestMedals.Add(gamerHandle, perUserMedalStat);
            }

            #endregion // Read the medals data and store the stats per player 

            return perUserHighestMedals;
                }
            }
        }

        /// <summary>
        /// Like the highest-medal reader, but also reads the stored bronze, silver and gold totals
        /// from the latest record instead of deriving them from the medal.
        /// </summary>
        private IDictionary<string, MiniGameMedalStat> GetDetailedMedalDataFromTable(VerticaConnection conn,
            String tableSuffix, TELLAVOPlatform platform, uint leaderboardVersion, 
            IList<string> gamerHandles, PerUserLeaderboardParams parameters, string miniGameName)
        {
            // Determine schema to query data from.
            String schema = Conversion.PlatformToSchema(platform);

            // Build the query to get all the medals data.
            StringBuilder sb = new StringBuilder();
            // This column order fixes the reader indexes: 0 is the handle, 1 is MEDAL, 2 is
            // bronze, 3 is silver and 4 is gold.
            sb.Append(
                "SELECT PlayerName, MEDAL, NUM_BRONZE_MEDALS, NUM_SILVER_MEDALS, NUM_GOLD_MEDALS ");
            sb.Append("FROM (SELECT PlayerName, MEDAL, NUM_BRONZE_MEDALS, NUM_SILVER_MEDALS, NUM_GOLD_MEDALS, ");
            sb.Append("ROW_NUMBER() OVER(PARTITION BY PlayerName ORDER BY Timestamp DESC) AS HistoryIndex ");
            sb.Append(String.Format("FROM {0}.Leaderboard_Player_Stats_v{1}_MINI_GAMES_{2} lb ", schema, leaderboardVersion, tableSuffix));
            sb.Append(String.Format("WHERE lb.PlayerName IN ({0}) ",
                GetGamerHandlePlaceholders(gamerHandles.Count)));

            // Same date window rules as the highest-medal query: inclusive BETWEEN for both dates,
            // strict comparisons for one.
            if (parameters.StartDate != null && parameters.EndDate != null)
            {
                sb.Append("AND lb.Timestamp BETWEEN '" + parameters.StartDate.Value.ToString("u") +
                    "' AND '" + parameters.EndDate.Value.ToString("u") + "' ");
            }
            else if (parameters.StartDate != null)
            {
                sb.Append("AND lb.Timestamp > '" + parameters.StartDate.Value.ToString("u") + "' ");
            }
            else if (parameters.EndDate != null)
            {
                sb.Append("AND lb.Timestamp < '" + parameters.EndDate.Value.ToString("u") + "' ");
            }

            // As above, the outer filter keeps one row, the newest, per player.
            sb.Append(") AS AllStats WHERE HistoryIndex = 1; ");

            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;
                // Handle values are bound as parameters in the same order the placeholders were
                // generated.
                AddGamerHandleParameters(command, gamerHandles);
                using (VerticaDataReader reader = command.ExecuteReader())
                {
            IDictionary<string, MiniGameMedalStat> perUserHighestMedals =
                new Dictionary<string, MiniGameMedalStat>();


            #region Read the detail medals data and store the stats per player

            while (reader.Read())
            {
                // i walks the columns. GetString(i++) reads index 0 and leaves i at 1, and each
                // ++i below advances before the NULL check, so the check and the GetUInt32 read
                // always use the same column.
                int i = 0;
                string gamerHandle = reader.GetString(i++);

                uint highestMedal = 0;
                uint totalBronzeMedals = 0;
                uint totalSilverMedals = 0;
                uint totalGoldMedals = 0;

                // Each NULL column leaves its value at 0.
                if (reader[i] != DBNull.Value)
                {
                    highestMedal = reader.GetUInt32(i);
                }
                if (reader[++i] != DBNull.Value)
                {
                    totalBronzeMedals = reader.GetUInt32(i);
                }
                if (reader[++i] != DBNull.Value)
                {
                    totalSilverMedals = reader.GetUInt32(i);
                }
                if (reader[++i] != DBNull.Value)
                {
                    totalGoldMedals = reader.GetUInt32(i);
                }

                // Totals are copied as stored, unlike the highest-medal reader, which sets at most
                // one count to 1.
                MiniGameMedalStat perUserMedalStat = new MiniGameMedalStat()
                {
                    MiniGameName = miniGameName,
                    HighestMedal = highestMedal,
                    BronzeMedals = totalBronzeMedals,
                    SilverMedals = totalSilverMedals,
                    GoldMedals = totalGoldMedals
                };

                // One row per player from the HistoryIndex filter keeps this Add from seeing a
                // duplicate handle.
                perUserHighestMedals.Add(gamerHandle, perUserMedalStat);
            }

            #endregion // Read the detail medals data and store the stats per player 

            return perUserHighestMedals;
                }
            }
        }
        #endregion // Private Methods
    }
}
