/*
 * Counts multiplayer invites received, grouped into time buckets, separately for invites between
 * players and invites to NPCs. Generate runs the same query shape twice on one connection, once
 * per packet table, and merges both result sets into one HistoricalInviteStats keyed by bucket
 * time. The first pass creates an entry per time. The second fills NPC counts into existing
 * entries or adds new ones, and keeps the larger of the two gamer counts.
 */
namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using LORVIVIO.Statistics.Common;
    using LORVIVIO.Statistics.Common.Model.Telemetry;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.VerticaServices.DataAccess;
    using Conversion = LORVIVIO.Statistics.VerticaServices.Util.Conversion;

    /// <summary>
    /// Report of the multiplayer invites received over time.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPInvitesReport : PlayerStatsReportBase<HistoricalInviteStats, HistoricalTelemetryParams>
    {
        public MPInvitesReport()
            : base(ReportNames.MPInvitesReport)
        {
        }

        protected override HistoricalInviteStats Generate(Vertica.Data.VerticaClient.VerticaConnection conn,
                                                          HistoricalTelemetryParams parameters)
        {
            HistoricalInviteStats invitesStat = new HistoricalInviteStats();

            // First get all of the invites that have been sent by players to other players.
            Vertica.Data.VerticaClient.VerticaCommand command = conn.CreateCommand();
            command.CommandText = this.CreateQueryForPacket(parameters, "INVITE_RECEIVED");
            command.Connection = conn;
            Vertica.Data.VerticaClient.VerticaDataReader reader = command.ExecuteReader();

            // Columns come in the order the query selects them: 0 is the bucket time, 1 the invite
            // count and 2 the distinct gamer count. A NULL leaves that property as constructed.
            // The query groups by DateVal, so each time is added only once in this pass.
            while (reader.Read())
            {
                DateTime time = reader.GetDateTime(0);
                HistoricalInviteStat stat = new HistoricalInviteStat();
                if (reader[1] != DBNull.Value)
                {
                    stat.InvitesReceived = reader.GetUInt64(1);
                }

                if (reader[2] != DBNull.Value)
                {
                    stat.GamerCount = reader.GetUInt64(2);
                }

                invitesStat.Add(time, stat);
            }

            // The first reader and command are disposed before the local variables are reused for
            // the second query on the same connection.
            reader.Dispose();
            command.Dispose();

            // Next get all of the invites that have been sent by players to NPCs.
            command = conn.CreateCommand();
            command.CommandText = this.CreateQueryForPacket(parameters, "NPC_INVITE_RECEIVED");
            command.Connection = conn;
            reader = command.ExecuteReader();

            while (reader.Read())
            {
                DateTime time = reader.GetDateTime(0);
                HistoricalInviteStat stat;
                // A time returned only by the NPC query gets a new entry here, which holds NPC
                // invites but no player invites.
                if (!invitesStat.TryGetValue(time, out stat))
                {
                    stat = new HistoricalInviteStat();
                    invitesStat.Add(time, stat);
                }

                if (reader[1] != DBNull.Value)
                {
                    stat.NPCInvitesReceived = reader.GetUInt64(1);
                }

                if (reader[2] != DBNull.Value)
                {
                    // The gamer count keeps the larger of the two per-packet distinct counts
                    // rather than adding them. For example, 40 gamers in the player invite table
                    // and 55 in the NPC table give 55.
                    if (stat.GamerCount < reader.GetUInt64(2))
                    {
                        stat.GamerCount = reader.GetUInt64(2);
                    }
                }
            }

            reader.Dispose();
            command.Dispose();

            return invitesStat;
        }

        /// <summary>
        /// The packet name is spliced into the table name Telemetry_Gta5Debug_{packet}, so it must
        /// name a table present in every queried platform schema. Each platform contributes raw
        /// rows joined to their header for AccountId, and DateVal is the bucket that
        /// CreateDateTimeGroupQuery derives from DateTime for the GroupMode. Counting happens once
        /// over the union, so an AccountId seen on several platforms in one bucket counts once in
        /// GamerCount.
        /// </summary>
        private string CreateQueryForPacket(HistoricalTelemetryParams parameters, string packet)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat("SELECT ");
            queryBuilder.AppendFormat("{0} AS DateVal, ", this.CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
            queryBuilder.AppendFormat("COUNT(SubmissionId) AS Invites, ");
            queryBuilder.AppendFormat("COUNT(DISTINCT(AccountId)) AS GamerCount ");
            queryBuilder.AppendFormat("FROM ( ");  
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                queryBuilder.AppendFormat("SELECT inv.DateTime, inv.SubmissionId, h.AccountId ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Debug_{1} inv ", schema, packet);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=inv.SubmissionId ", schema);
                this.AddRestrictions(queryBuilder, platform, parameters, "inv");
            }

            queryBuilder.AppendFormat(") AS AllStats ");
            queryBuilder.AppendFormat("GROUP BY DateVal;");
            return queryBuilder.ToString();
        }
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
