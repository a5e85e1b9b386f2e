/*
 * Lists the distinct gamers seen in the range. For each requested platform it selects the user
 * name, platform id and account id from header rows joined to player accounts. It then unions the
 * platforms, removes duplicates and orders the rows by platform and then by handle. With no
 * platforms the list is empty and no query runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// The gamers seen in the range: those that OnlineGamerCountReport counts, with their player
    /// accounts' user names and platforms.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class OnlineGamersReport :
        PlayerStatsReportBase<List<Gamer>, TelemetryParams>
    {
        #region Constructor(s)
        public OnlineGamersReport()
            : base(ReportNames.OnlineGamersReport)
        {
        }
        #endregion // Constructor(s)

        #region Query Methods
        protected override List<Gamer> Generate(VerticaConnection conn, TelemetryParams parameters)
        {
            List<Gamer> gamers = new List<Gamer>();
            if (!parameters.Platforms.Any())
            {
                return gamers;
            }

            VerticaCommand command = conn.CreateCommand();
            command.Connection = conn;
            StringBuilder query = new StringBuilder();
            query.Append("SELECT DISTINCT GamerHandle, Platform, Id FROM ( ");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                if (!first)
                {
                    // UNION ALL keeps every row here, and the outer SELECT DISTINCT removes the
                    // repeats. A gamer with many header rows therefore appears once.
                    query.Append("UNION ALL ");
                }
                first = false;

                query.Append("SELECT pa.UserName AS GamerHandle, pa.PlatformId AS Platform, pa.AccountId AS Id ");
                query.AppendFormat("FROM {0}.Telemetry_Gta5_header h ", Conversion.PlatformToSchema(platform));
                AddAccountJoins(query, parameters, platform, "h.AccountId", true);
                // Only the header date column is passed, unlike the reports that also restrict an
                // event table's date column.
                List<String> restrictions = GetParameterRestrictions(command, parameters, platform, "h.DateTime");
                if (restrictions.Any())
                {
                    query.AppendFormat("WHERE {0} ", String.Join(" AND ", restrictions));
                }
            }
            // The ORDER BY on the outer query sorts the merged rows of all platforms together, not
            // each platform separately.
            query.Append(") AS AllGamers ORDER BY Platform, GamerHandle;");
            command.CommandText = query.ToString();

            // The platform is read from the account's platform id, as the data service reads it.
            using (VerticaDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    gamers.Add(new Gamer
                    {
                        GamerHandle = reader.IsDBNull(0) ? null : reader.GetString(0),
                        Platform = (TELLAVOPlatform)reader.GetInt32(1),
                        Id = reader.GetInt64(2)
                    });
                }
            }
            return gamers;
        }
        #endregion // Query Methods
    } // OnlineGamersReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
