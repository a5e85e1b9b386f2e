/*
 * Lists multiplayer characters ranked by total experience, one page at a time. CreateQueryString
 * builds a single SQL query. Per platform, it finds the characters active in the restricted header
 * rows, joins their experience totals, and takes UserName and PlatformId through
 * AddPlayerAccountJoin. It then unions the platforms before sorting by experience and applying
 * Offset and Count. Generate reads each row into a TopRankedGamer, in the order returned.
 */
namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using LORVIVIO.Statistics.Common;
    using LORVIVIO.Statistics.Common.Model.Telemetry;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.VerticaServices.DataAccess;
    using Conversion = Util.Conversion;

    /// <summary>
    /// Report of the multiplayer characters ranked by experience earned.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPTopRankedGamersReport :
        PlayerStatsReportBase<List<TopRankedGamer>, MPTopRankedGamerParams>
    {
        public MPTopRankedGamersReport()
            : base(ReportNames.MPTopRankedGamersReport)
        {
        }

        protected override List<TopRankedGamer> Generate(Vertica.Data.VerticaClient.VerticaConnection conn, MPTopRankedGamerParams parameters)
        {
            List<TopRankedGamer> gamers = new List<TopRankedGamer>();

            Vertica.Data.VerticaClient.VerticaCommand command = conn.CreateCommand();
            command.CommandText = this.CreateQueryString(parameters);
            Vertica.Data.VerticaClient.VerticaDataReader reader = command.ExecuteReader();

            // Columns follow the outer SELECT: 0 is UserName, 1 is PlatformId converted to a
            // platform value, 2 is cid as the character slot, 3 is mp as the character id, and 4
            // is the experience sum.
            while (reader.Read())
            {
                TopRankedGamer gamer = new TopRankedGamer();
                gamer.GamerHandle = reader.GetString(0);
                gamer.Platform = LORVIVIO.TELLAVO.TELLAVOPlatformUtils.TELLAVOPlatformFromId(reader.GetInt32(1));
                gamer.CharacterSlot = reader.GetUInt32(2);
                gamer.CharacterId = reader.GetUInt32(3);
                gamer.XP = reader.GetUInt64(4);
                gamers.Add(gamer);
            }

            return gamers;
        }

        private string CreateQueryString(MPTopRankedGamerParams parameters)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat("SELECT ");
            queryBuilder.AppendFormat("UserName, ");
            queryBuilder.AppendFormat("PlatformId, ");
            queryBuilder.AppendFormat("cid AS CharSlot, ");
            queryBuilder.AppendFormat("mp AS CharId, ");
            queryBuilder.AppendFormat("xp ");
            queryBuilder.AppendFormat("FROM (");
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
                queryBuilder.AppendFormat("SELECT ");
                queryBuilder.AppendFormat("pa.UserName, pa.PlatformId, MaxXp.* ");
                queryBuilder.AppendFormat("FROM ( ");
                // ActiveChars holds each distinct AccountId, cid and mp combination among the
                // header rows that pass AddRestrictions.
                queryBuilder.AppendFormat("SELECT h.AccountId, h.cid, h.mp ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5_header h ", schema);
                this.AddRestrictions(queryBuilder, platform, parameters);
                queryBuilder.AppendFormat("GROUP BY h.AccountId, h.cid, h.mp ");
                queryBuilder.AppendFormat(") AS ActiveChars ");
                queryBuilder.AppendFormat("INNER JOIN ( ");
                // MaxXp sums AWARD_XP amounts per character over every header with mp not 0, with
                // no AddRestrictions applied. A character's experience is therefore its total
                // across all submissions in the table, not only those in the restricted set. The
                // inner join then keeps only the characters present in ActiveChars.
                queryBuilder.AppendFormat("SELECT h.AccountId, h.cid, h.mp, SUM(mp.Amount) AS xp ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_AWARD_XP mp ", schema);
                queryBuilder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=mp.SubmissionId ",
                    schema);
                queryBuilder.AppendFormat("WHERE h.mp != 0 ");
                queryBuilder.AppendFormat("GROUP BY h.AccountId, h.cid, h.mp ");
                queryBuilder.AppendFormat(") AS MaxXp ");
                queryBuilder.AppendFormat(
                    "ON MaxXp.AccountId=ActiveChars.AccountId AND MaxXp.cid=ActiveChars.cid AND MaxXp.mp=ActiveChars.mp ");
                this.AddPlayerAccountJoin(queryBuilder, platform, "MaxXp.AccountId");
                // Characters whose total is at or above UpperXPLimit are dropped before ranking;
                // for example, a limit of 1000000 keeps 999999 but not 1000000.
                queryBuilder.AppendFormat("WHERE MaxXp.xp < {0} ", parameters.UpperXPLimit);
            }

            queryBuilder.AppendFormat(") AS AllStats ");
            // Sorting and paging apply after the platform union, so ranks span all platforms.
            // Offset 20 with Count 10 returns the 21st to 30th highest totals.
            queryBuilder.AppendFormat("ORDER BY xp DESC ");
            queryBuilder.AppendFormat("OFFSET {0} LIMIT {1};", parameters.Offset, parameters.Count);
            return queryBuilder.ToString();
        }
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
